namespace OBDAVIO.Desk.Code.Enums
{
    /// <summary>
    /// Modalità di apertura di una form.
    /// </summary>
    public enum CMDGUIFormMode
    {
        View,
        Edit
    }
}
