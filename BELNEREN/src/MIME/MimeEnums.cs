/*
 * Enumerations for mail and MIME handling: authentication methods, content disposition, transfer
 * encoding and media types. Disposition and transfer encoding both use 30 for NotSpecified and 40
 * for Unknown.
 */
namespace MIME
{
    public enum AuthType
    {
        Plain = 0,
        APOP = 1,
        LOGIN = 2,
        CRAM_MD5 = 3,
        DIGEST_MD5 = 4,
    }

    public enum ContentDisposition
    {
        Attachment = 0,
        Inline = 1,
        NotSpecified = 30,
        Unknown = 40,
    }

    public enum ContentTransferEncoding
    {
        _7bit = 1,
        _8bit = 2,
        Binary = 3,
        QuotedPrintable = 4,
        Base64 = 5,
        NotSpecified = 30,
        Unknown = 40,
    }

    /// <summary>
    /// Each subtype value is its family bit plus its own bit. For example, Text_html is 5 (1 + 4)
    /// and Image_gif is 96 (32 + 64), so masking a value with Text or Image tests its family.
    /// </summary>
    public enum MediaType
    {
        Text = 1,
        Text_plain = 3,
        Text_html = 5,
        Text_xml = 9,
        Text_rtf = 17,
        Image = 32,
        Image_gif = 96,
        Image_tiff = 160,
        Image_jpeg = 288,
        Audio = 512,
        Video = 1024,
        Application = 2048,
        Application_octet_stream = 6144,
        Multipart = 8192,
        Multipart_mixed = 24576,
        Multipart_alternative = 40960,
        Multipart_parallel = 73728,
        Multipart_related = 139264,
        Multipart_signed = 270336,
        Message = 524288,
        NotSpecified = 1048576,
        Unknown = 2097152,
    }
}
