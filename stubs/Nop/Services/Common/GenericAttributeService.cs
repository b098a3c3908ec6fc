// Stand-in for nopCommerce's Nop.Services.Common.GenericAttributeService: GenericAttribute rows keyed by the entity's type name.
using System.ComponentModel;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Data;

namespace Nop.Services.Common;

/// <summary>
/// Generic attribute service
/// </summary>
public partial class GenericAttributeService : IGenericAttributeService
{
    #region Fields

    private readonly IRepository<GenericAttribute> _genericAttributeRepository;

    #endregion

    #region Ctor

    public GenericAttributeService(IRepository<GenericAttribute> genericAttributeRepository)
    {
        _genericAttributeRepository = genericAttributeRepository;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Get an attribute of an entity
    /// </summary>
    /// <typeparam name="TPropType">Property type</typeparam>
    /// <param name="entity">Entity</param>
    /// <param name="key">Key</param>
    /// <param name="storeId">Load a value specific for a certain store; pass 0 to load a value shared for all stores</param>
    /// <param name="defaultValue">Default value</param>
    /// <returns>A task that represents the asynchronous operation; the task result contains the attribute</returns>
    public virtual async Task<TPropType> GetAttributeAsync<TPropType>(BaseEntity entity, string key, int storeId = 0, TPropType defaultValue = default)
    {
        ArgumentNullException.ThrowIfNull(entity);

        var keyGroup = entity.GetType().Name;
        var attributes = await _genericAttributeRepository.GetAllAsync(query => query.Where(attribute =>
            attribute.EntityId == entity.Id
            && attribute.KeyGroup == keyGroup
            && attribute.StoreId == storeId
            && string.Equals(attribute.Key, key, StringComparison.InvariantCultureIgnoreCase)));

        var prop = attributes.FirstOrDefault();
        if (prop == null || string.IsNullOrEmpty(prop.Value))
            return defaultValue;

        var converter = TypeDescriptor.GetConverter(typeof(TPropType));
        if (!converter.CanConvertFrom(typeof(string)) || !converter.IsValid(prop.Value))
            return defaultValue;

        return (TPropType)converter.ConvertFromInvariantString(prop.Value);
    }

    /// <summary>
    /// Save an attribute of an entity
    /// </summary>
    /// <typeparam name="TPropType">Property type</typeparam>
    /// <param name="entity">Entity</param>
    /// <param name="key">Key</param>
    /// <param name="value">Value</param>
    /// <param name="storeId">Store identifier; pass 0 if this attribute will be available for all stores</param>
    /// <returns>A task that represents the asynchronous operation</returns>
    public virtual async Task SaveAttributeAsync<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0)
    {
        ArgumentNullException.ThrowIfNull(entity);

        var keyGroup = entity.GetType().Name;
        await _genericAttributeRepository.DeleteAsync(attribute =>
            attribute.EntityId == entity.Id && attribute.KeyGroup == keyGroup && attribute.StoreId == storeId
            && string.Equals(attribute.Key, key, StringComparison.InvariantCultureIgnoreCase));

        var valueStr = TypeDescriptor.GetConverter(typeof(TPropType)).ConvertToInvariantString(value);
        if (!string.IsNullOrWhiteSpace(valueStr))
            await _genericAttributeRepository.InsertAsync(new GenericAttribute
            {
                EntityId = entity.Id, KeyGroup = keyGroup, Key = key, Value = valueStr, StoreId = storeId
            });
    }

    #endregion
}
