namespace ObreRo.ViewModels
{
    /// <summary>
    /// The initials of seven consecutive days, heading the weekly earnings graph.
    /// </summary>
    public class WeekDayViewModel
    {
        public string WeekDay1 { get; set; }
        public string WeekDay2 { get; set; }
        public string WeekDay3 { get; set; }
        public string WeekDay4 { get; set; }
        public string WeekDay5 { get; set; }
        public string WeekDay6 { get; set; }
        public string WeekDay7 { get; set; }
    }
}
