/*
 * Pairs a rich-text document Field with a short and a full file name, all as plain settable
 * properties.
 */
using DevExpress.Xpo;
using DevExpress.XtraRichEdit;
using Rebex.Mail;
using Rebex.Mime.Headers;
using System.Runtime.CompilerServices;
using DevExpress.XtraRichEdit.API.Native;

public class FileFieldInfo
{
    public Field DocField { get; set; }
    public string FileName { get; set; }
    public string FullFileName { get; set; }
}
