/*
 * Carries an error's integer code and its text message.
 */
namespace DalnoTro.ClientApiSdk.Models
{
    public class Error
    {
        public int Code { get; set; }

        public string Message { get; set; }
    }
}
