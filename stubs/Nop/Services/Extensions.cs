// Stand-in for nopCommerce's Nop.Services.Extensions: enum values as a select list.
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Infrastructure;
using Nop.Services.Localization;

namespace Nop.Services;

/// <summary>
/// Extensions
/// </summary>
public static partial class Extensions
{
    /// <summary>
    /// Convert to select list
    /// </summary>
    /// <typeparam name="TEnum">Enum type</typeparam>
    /// <param name="enumObj">Enum</param>
    /// <param name="markCurrentAsSelected">Mark current value as selected</param>
    /// <param name="valuesToExclude">Values to exclude</param>
    /// <param name="useLocalization">Localize</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the selectList</returns>
    public static async Task<SelectList> ToSelectListAsync<TEnum>(this TEnum enumObj,
        bool markCurrentAsSelected = true, int[] valuesToExclude = null, bool useLocalization = true) where TEnum : struct
    {
        if (!typeof(TEnum).IsEnum)
            throw new ArgumentException("An Enumeration type is required.", nameof(enumObj));

        var localizationService = EngineContext.Current.Resolve<ILocalizationService>();

        var values = new List<SelectListItem>();
        foreach (var enumValue in Enum.GetValues(typeof(TEnum)).Cast<TEnum>())
        {
            var value = Convert.ToInt32(enumValue);
            if (valuesToExclude != null && valuesToExclude.Contains(value))
                continue;

            values.Add(new SelectListItem
            {
                Value = value.ToString(),
                Text = useLocalization ? await localizationService.GetLocalizedEnumAsync(enumValue) : enumValue.ToString()
            });
        }

        object selectedValue = null;
        if (markCurrentAsSelected)
            selectedValue = Convert.ToInt32(enumObj);

        return new SelectList(values, "Value", "Text", selectedValue?.ToString());
    }
}
