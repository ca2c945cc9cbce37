/// <summary>
/// Notification permission states; NotDetermined is the default zero value.
/// </summary>
public enum OSNotificationPermission
{
    NotDetermined,
    Denied,
    Authorized
}
