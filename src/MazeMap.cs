// JSON reply of up_secret_enter: the maze the player is in.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct MazeMap
{
    public int mapSN;
    public int pos;
    public int[] obstacleIndex;
    public int RemainCount;
}
