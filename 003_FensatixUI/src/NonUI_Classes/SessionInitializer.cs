namespace FensatixUI.NonUI_Classes
{
    /// <summary>
    /// Has no fields or logic; constructing it has no effect.
    /// </summary>
    public class SessionInitializer
    {
        public SessionInitializer()
        {
        }
    }
}
