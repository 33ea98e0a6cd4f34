using System;

namespace DORLERO
{
	// One entry of a generation list (AGControlItems): an output file the user can switch on or off
	public class AGControlItem
	{
		public string ItemId { get; set; } = string.Empty; // Control item ID (control ID, plus "_" + tag extension if any, or "@..." for misc files)
		public string ItemName { get; set; } = string.Empty; // Output file name
		public bool ItemGen { get; set; } = true; // Generate the file
		public string ItemRemark { get; set; } = string.Empty; // Remark shown in the generation list
		public string ItemDest { get; set; } = string.Empty; // Full output path, set during generation
		public bool ItemHasHeaderFooter { get; set; } = false; // File has a header/footer that can be skipped
		public bool ItemSkipHeaderFooter { get; set; } = false; // Skip header/footer
	}
}
