using System.Linq;
using System.Net.Mail;

namespace MMLibD;

public static class Validations
{
    /// <summary>
    /// One plain address (no display name) whose domain has a dot.
    /// </summary>
    public static bool EmailAddress(string address, out string errorMessage)
    {
        errorMessage = "";
        if (MailAddress.TryCreate(address, out MailAddress mail) && mail.Address == address && mail.Host.Contains('.'))
            return true;
        errorMessage = "Email address '" + address + "' is invalid";
        return false;
    }

    /// <summary>
    /// A ten-digit number, with an optional leading 1, written with digits, blanks and ( ) - . +
    /// only. The number comes back as 555-123-4567.
    /// </summary>
    public static bool PhoneNumber(string phone, out string massaged, out string errorMessage)
    {
        massaged = "";
        errorMessage = "";
        string digits = Stringing.MassagePhoneNumber(phone);
        if (digits.Length == 11 && digits[0] == '1')
            digits = digits.Substring(1);
        if (digits.Length != 10 || phone.Any(c => !char.IsDigit(c) && " ()-.+".IndexOf(c) < 0))
        {
            errorMessage = "Phone number '" + phone + "' must be 10 digits";
            return false;
        }
        massaged = digits.Substring(0, 3) + "-" + digits.Substring(3, 3) + "-" + digits.Substring(6);
        return true;
    }
}
