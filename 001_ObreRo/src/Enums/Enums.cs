namespace ObreRo.Enums
{
    /// <summary>
    /// Has no members or behaviour; only its constructor is defined.
    /// </summary>
    public class Enums
    {
        public Enums()
        {
        }
    }

    /// <summary>Passenger attendance; 0 = not marked yet.</summary>
    public enum AttendanceAction
    {
        Present = 1,
        DropOff = 2,
        Absent = 3
    }

    /// <summary>ActionType of POST /stop/updateStatus/.</summary>
    public enum StopStatusActionType
    {
        Arrived = 1,
        Departed = 2,
        Skipped = 3
    }
}
