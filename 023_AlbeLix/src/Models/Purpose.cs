namespace AlbeLix.Models
{
    /// <summary>
    /// What a build is meant for; sent with telemetry as its name.
    /// </summary>
    public enum Purpose
    {
        Full,
        Test,
        Coupon
    }
}
