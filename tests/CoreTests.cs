/*
 * Checks three shared mechanisms: Messenger's listener registration and error handling, Task's
 * binding of a null argument, and a struct round trip through ByteConvert. The static counter is
 * reset, and the Help listeners cleared, at the start of the Messenger test.
 */
using System;
using Xunit;

/// <summary>The shared rules the game rests on: the message table, delayed tasks and the packet writer.</summary>
public class CoreTests
{
    static int calls;

    static void Count() { calls++; }

    [Fact]
    public void TheMessengerRefusesARepeatedStaticListenerAndLogsAThrowingOne()
    {
        // Clears Help listeners left from earlier runs so calls counts only this test's listeners.
        Messenger.RemoveListener(MessageType.Help);
        calls = 0;
        Messenger.AddListener(MessageType.Help, Count);
        Messenger.AddListener(MessageType.Help, Count);
        Messenger.AddListener(MessageType.Help, () => { throw new InvalidOperationException("listener fault"); });
        lock (Game.Errors) Game.Errors.Clear();
        // Broadcast still returns true although a listener throws; the fault appears only in
        // Game.Errors, read under its lock.
        Assert.True(Messenger.Broadcast(MessageType.Help));
        Messenger.RemoveListener(MessageType.Help);
        Assert.Equal(1, calls);
        lock (Game.Errors) Assert.Contains(Game.Errors, e => e.Contains("listener fault"));
    }

    [Fact]
    public void ATaskBindsANullArgument()
    {
        string got = "unset";
        Task task = Task.NewTask<string>(s => got = s, null);
        task.Execution();
        // got starts non-null, so a null result proves the bound null was passed.
        Assert.Null(got);
    }

    public struct Signed
    {
        public short s;
        public int i;
    }

    [Fact]
    public void NegativeNumbersAreWrittenAndReadBack()
    {
        byte[] bytes = ByteConvert.StructToBytes(typeof(Signed), new Signed { s = -1, i = -300 }, false);
        Signed back = (Signed)ByteConvert.BytesToStruct(typeof(Signed), bytes, 0);
        // -1 as a short and -300 as an int must both survive the round trip with their sign.
        Assert.Equal(-1, back.s);
        Assert.Equal(-300, back.i);
    }
}
