/*
 * Enumerates the four kinds of QR content: text, URL, phone and e-mail.
 */
namespace QRCoder.Model
{
    public enum QRType
    {
        Text,
        Url,
        Phone,
        Email
    }
}
