namespace ZalnoRen.Models
{
    /// <summary>
    /// The user's gender as the app sets it; written as an sbyte.
    /// </summary>
    public enum Gender : sbyte
    {
        Unknown,
        Male,
        Female
    }
}
