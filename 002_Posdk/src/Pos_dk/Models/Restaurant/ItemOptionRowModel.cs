/*
 * Holds one flat row of item option setup, putting an option container's name, order and selection
 * rules side by side with one option item's name, price, unit, group and tax values.
 */
using System.Collections.Generic;

namespace Pos_dk.Models.Restaurant
{
    public class ItemOptionRowModel
    {
        public int Id { get; set; }

        public int ContainerId { get; set; }

        /// <summary>
        /// Both name strings default to empty rather than null.
        /// </summary>
        public string ContainerName { get; set; } = "";

        public int Queue { get; set; }

        public int ItemId { get; set; }

        public string ItemName { get; set; } = "";

        public bool IsDefault { get; set; }

        public bool IsMandatory { get; set; }

        public int MinValue { get; set; }

        public int MaxValue { get; set; }

        public bool IsMultiSelect { get; set; }

        public decimal Price { get; set; }

        public int UnitId { get; set; }

        public int GroupId { get; set; }

        public int TaxId { get; set; }

        public int ItemNumber { get; set; }

        public decimal TaxPercent { get; set; }
    }
}
