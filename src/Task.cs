/*
 * Packages a delegate with arguments checked against its parameters, so Execution can run it
 * later. The checking constructor builds a full argument array and fills missing optional
 * parameters from their defaults. On any mismatch it logs an error and leaves the delegate unset,
 * which makes Execution do nothing.
 */
using System.Reflection;
using System;
using UnityEngine;

public struct Task
{
    private Delegate func;
    private object[] param;
    public Task(Callback func)
    {
        this.func = func;
        this.param = null;
    }

    public Task(Delegate func, params object[] param)
    {
        this.func = null;
        this.param = null;

        if (func == null)
        {
            return;
        }
        // Arguments are matched by exact runtime type, so a derived type or boxed int passed for a
        // long parameter is rejected; a null argument is bound as it is.
        ParameterInfo[] pArray = func.Method.GetParameters();
        int pLength = pArray.Length;

        int aLength = param == null ? 0 : param.Length;
        // Sized to the parameter count, so extra arguments are dropped. Three arguments for a
        // two-parameter method keep the first two.
        this.param = new object[pLength];
        for (int i = 0; i < pLength; i++)
        {
            if (i < aLength)
            {
                if (param[i] != null && pArray[i].ParameterType != param[i].GetType())
                {
                    Debug.LogError(string.Format("建立任务失败！输入的第[{0}]个参数类型[{1}]与任务委托所需的参数类型[{2}]不匹配。", i + 1, param[i].GetType(), pArray[i].ParameterType));
                    return;
                }
                else
                {
                    this.param[i] = param[i];
                }
            }
            else
            {
                // For f(int a, string b = "x") given only 5, the array becomes 5 and "x".
                if (pArray[i].IsOptional)
                {
                    this.param[i] = pArray[i].RawDefaultValue;
                }
                else
                {
                    // Counts the leading required parameters for the error message, stopping at
                    // the first optional one.
                    int pMin = 0;
                    foreach (ParameterInfo pi in pArray)
                    {
                        if (!pi.IsOptional)
                        {
                            pMin++;
                        }
                        else
                        {
                            break;
                        }
                    }
                    Debug.LogError(string.Format("建立任务失败！输入的参数个数[{0}]少于任务委托所需的最少参数个数[{1}]。", aLength, pMin));
                    return;
                }
            }
        }
        // Assigned last, so any early return leaves the task empty.
        this.func = func;
    }

    public static Task NewTask<T>(Callback<T> func, T arg1)
    {
        return new Task(func, arg1);
    }

    public static Task NewTask<T, U>(Callback<T, U> func, T arg1, U arg2)
    {
        return new Task(func, arg1, arg2);
    }

    public static Task NewTask<T, U, V>(Callback<T, U ,V> func, T arg1, U arg2, V arg3)
    {
        return new Task(func, arg1, arg2, arg3);
    }

    public void Execution()
    {
        try
        {
            if (func != null)
            {
                func.DynamicInvoke(param);
            }
        }
        catch
        {
            Debug.LogError(string.Format("任务[{0}]执行失败！", func.Method.Name));
        }
        finally
        {
            // Clearing after the call makes the task one-shot. Being a struct, only the copy
            // Execution was called on is cleared.
            func = null;
            param = null;
        }
    }
}
