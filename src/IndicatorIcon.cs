public enum IndicatorIcon
{
    None,
    QuestGiver,
    QuestSubject,
    Shop,
    Hardcore
}
