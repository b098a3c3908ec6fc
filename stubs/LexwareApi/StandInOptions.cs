// Stand-in for the Lexware Office public REST API: the options of the stand-in server (configuration and command line).

namespace LexwareApi;

/// <summary>
/// Represents the options of the stand-in server
/// </summary>
public class StandInOptions
{
    #region Constants

    /// <summary>
    /// Default bearer key
    /// </summary>
    public const string DefaultApiKey = "test-api-key";

    /// <summary>
    /// Default organization id
    /// </summary>
    public const string DefaultOrganizationId = "5f0c3b8e-7a41-4c2e-9d6b-2a9e1c7f4b10";

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the bearer key every API call must carry
    /// </summary>
    public string ApiKey { get; set; } = DefaultApiKey;

    /// <summary>
    /// Gets or sets the company name of the profile
    /// </summary>
    public string CompanyName { get; set; } = "Musterhandel GmbH (stand-in)";

    /// <summary>
    /// Gets or sets the organization id of the profile
    /// </summary>
    public string OrganizationId { get; set; } = DefaultOrganizationId;

    /// <summary>
    /// Gets or sets the tax type of the profile ("net" or "gross")
    /// </summary>
    public string TaxType { get; set; } = TaxTypes.Net;

    /// <summary>
    /// Gets or sets a value indicating whether the organization is a small business
    /// </summary>
    public bool SmallBusiness { get; set; }

    /// <summary>
    /// Gets or sets the distance sales principle of the profile
    /// </summary>
    public string DistanceSalesPrinciple { get; set; } = "originPlus";

    /// <summary>
    /// Gets or sets the business features of the profile
    /// </summary>
    public List<string> BusinessFeatures { get; set; } = new() { "paymentconditions", "finalizeinvoices", BrandTokens.ActivePlanFeature };

    #endregion

    #region Methods

    /// <summary>
    /// Reads the options from the configuration (command line: --ApiKey key --TaxType gross --BusinessFeatures a,b ...)
    /// </summary>
    /// <param name="configuration">Configuration</param>
    /// <returns>Options</returns>
    public static StandInOptions Read(IConfiguration configuration)
    {
        var options = new StandInOptions();

        options.ApiKey = Value(configuration, nameof(ApiKey)) ?? options.ApiKey;
        options.CompanyName = Value(configuration, nameof(CompanyName)) ?? options.CompanyName;
        options.OrganizationId = Value(configuration, nameof(OrganizationId)) ?? options.OrganizationId;
        options.TaxType = Value(configuration, nameof(TaxType)) ?? options.TaxType;
        options.DistanceSalesPrinciple = configuration[nameof(DistanceSalesPrinciple)] ?? options.DistanceSalesPrinciple;

        if (bool.TryParse(configuration[nameof(SmallBusiness)], out var smallBusiness))
            options.SmallBusiness = smallBusiness;

        //a list either as children (--BusinessFeatures:0 a --BusinessFeatures:1 b) or as one comma-separated value
        var section = configuration.GetSection(nameof(BusinessFeatures));
        var children = section.GetChildren().Select(child => child.Value).Where(value => !string.IsNullOrWhiteSpace(value)).ToList();
        if (children.Any())
            options.BusinessFeatures = children;
        else if (section.Value != null)
            options.BusinessFeatures = section.Value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

        return options;
    }

    /// <summary>
    /// Gets a non-empty configuration value
    /// </summary>
    private static string Value(IConfiguration configuration, string key)
    {
        var value = configuration[key];

        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }

    #endregion
}
