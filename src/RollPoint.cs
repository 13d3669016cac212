namespace LogNut
{
    /// <summary>
    /// When a date-rolled log file starts anew.
    /// </summary>
    public enum RollPoint
    {
        NotApplicable,
        FirstRunOfProgram,
        TopOfHour,
        TopOfDay,
        TopOfWeek,
        TopOfMonth
    }
}
