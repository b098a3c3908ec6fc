namespace MelveVo.Plugin.Misc.LexwareOffice.Builders;

/// <summary>
/// Marks the namespace of the document builders. The document builder itself lives in
/// …Services (LexwareInvoiceBuilder); this namespace is imported by LexwareOfficeService.12.cs
/// and must exist, so it holds this marker type only.
/// </summary>
internal static class BuildersNamespace
{
}
