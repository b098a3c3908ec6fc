namespace MelveVo.Plugin.Misc.LexwareOffice.Api.Models;

/// <summary>
/// Marks the namespace of the Lexware API models. The models themselves live in …Api
/// (LexwareApiModels.cs); this namespace is imported by LexwareOfficeService.19.cs and must
/// exist, so it holds this marker type only.
/// </summary>
internal static class ApiModelsNamespace
{
}
