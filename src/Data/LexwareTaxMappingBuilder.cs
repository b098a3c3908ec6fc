/*
 * Defines the tax mapping table's four text columns for table creation: type and subtype up to 50
 * characters, a note up to 1000 and a posting category id up to 100.
 */
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Mapping.Builders;
using MelveVo.Plugin.Misc.LexwareOffice.Domain;

namespace MelveVo.Plugin.Misc.LexwareOffice.Data
{
    /// <summary>
    /// FluentMigrator builder for the LexwareTaxMapping table.
    /// </summary>
    public class LexwareTaxMappingBuilder : NopEntityBuilder<LexwareTaxMapping>
    {
        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            // Every column here allows null, so code reading a mapping row must handle a missing
            // tax type, subtype or posting category.
            table
                .WithColumn(nameof(LexwareTaxMapping.TaxType)).AsString(50).Nullable()
                .WithColumn(nameof(LexwareTaxMapping.TaxSubType)).AsString(50).Nullable()
                .WithColumn(nameof(LexwareTaxMapping.TaxTypeNote)).AsString(1000).Nullable()
                .WithColumn(nameof(LexwareTaxMapping.PostingCategoryId)).AsString(100).Nullable();
        }
    }
}
