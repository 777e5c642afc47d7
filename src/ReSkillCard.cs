// JSON reply of up_char_skill_refine: the refined skill waiting to be saved.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct ReSkillCard
{
    public int skillValue;
    public int skillRare;
}
