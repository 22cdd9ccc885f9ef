using DevExpress.Utils;
using DevExpress.Xpo;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraRichEdit;
using Rebex.Mail;
using Rebex.Mime.Headers;
using System.Runtime.CompilerServices;
using DevExpress.XtraRichEdit.API.Native;

/// <summary>
/// Links a document field to the file it represents, by short and full name.
/// </summary>
public class FileFieldInfo
{
    public Field DocField { get; set; }
    public string FileName { get; set; }
    public string FullFileName { get; set; }
}
