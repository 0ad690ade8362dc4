namespace TorveZo.Hqx.Notifications.Models
{
    /// <summary>
    /// Mediator Keys for the <see cref="Mediator{TMediatorKey}"/>
    /// </summary>
    internal enum InterfaceMediatorKey
    {
        /// <summary>
        /// Show a Toast
        /// </summary>
        ShowToast = 0,
        /// <summary>
        /// Show a PopUp
        /// </summary>
        ShowPopUp = 1,
        /// <summary>
        /// Show a Modal Dialog
        /// </summary>
        ShowDialog = 2,
        /// <summary>
        /// Show a Tool Window
        /// </summary>
        ShowWindow = 3,
        
    }
}
