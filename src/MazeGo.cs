// JSON reply of up_secret_go: one maze move.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct MazeGo
{
    public string step;
    public int endObstacleIndex;
    public string obstacleName;
    public int npcIndex;
}
