// Stand-in for nopCommerce's Nop.Services.Catalog.ProductService: Product rows; the stand-in has no attribute combinations,
// so SKU, MPN and GTIN are the product's own.
using Nop.Core.Domain.Catalog;
using Nop.Data;

namespace Nop.Services.Catalog;

/// <summary>
/// Product service
/// </summary>
public partial class ProductService : IProductService
{
    #region Fields

    private readonly IRepository<Product> _productRepository;

    #endregion

    #region Ctor

    public ProductService(IRepository<Product> productRepository)
    {
        _productRepository = productRepository;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets product
    /// </summary>
    /// <param name="productId">Product identifier</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the product, or null</returns>
    public virtual async Task<Product> GetProductByIdAsync(int productId)
    {
        return await _productRepository.GetByIdAsync(productId);
    }

    /// <summary>
    /// Formats SKU
    /// </summary>
    /// <param name="product">Product</param>
    /// <param name="attributesXml">Attributes in XML format</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the SKU</returns>
    public virtual Task<string> FormatSkuAsync(Product product, string attributesXml = null)
    {
        ArgumentNullException.ThrowIfNull(product);

        return Task.FromResult(product.Sku);
    }

    /// <summary>
    /// Formats manufacturer part number
    /// </summary>
    /// <param name="product">Product</param>
    /// <param name="attributesXml">Attributes in XML format</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the manufacturer part number</returns>
    public virtual Task<string> FormatMpnAsync(Product product, string attributesXml = null)
    {
        ArgumentNullException.ThrowIfNull(product);

        return Task.FromResult(product.ManufacturerPartNumber);
    }

    /// <summary>
    /// Formats GTIN
    /// </summary>
    /// <param name="product">Product</param>
    /// <param name="attributesXml">Attributes in XML format</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the GTIN</returns>
    public virtual Task<string> FormatGtinAsync(Product product, string attributesXml = null)
    {
        ArgumentNullException.ThrowIfNull(product);

        return Task.FromResult(product.Gtin);
    }

    #endregion
}
