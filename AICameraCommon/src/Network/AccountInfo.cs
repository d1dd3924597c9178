/*
 * Plain credential pair: an account identifier and its password.
 */
namespace AICameraCommon.Network
{
    public class AccountInfo
    {
        public string Id { get; set; }
        public string Password { get; set; }
    }
}
