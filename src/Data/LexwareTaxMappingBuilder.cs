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
            table
                .WithColumn(nameof(LexwareTaxMapping.TaxRuleGroupKey)).AsString(50).Nullable()
                .WithColumn(nameof(LexwareTaxMapping.TaxRate)).AsString(50).Nullable()
                .WithColumn(nameof(LexwareTaxMapping.ExceptionProductSkus)).AsString(1000).Nullable()
                .WithColumn(nameof(LexwareTaxMapping.RevenueAccountNumber)).AsString(100).Nullable();
        }
    }
}
