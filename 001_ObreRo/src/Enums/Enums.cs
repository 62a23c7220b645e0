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
}
