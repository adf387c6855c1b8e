/*
 * A settable data holder for one inventory item: an optional deck and slot, plus its barcode and
 * status.
 */
using Brarito.KioskServices.Proxy.ComponentModel;

namespace Brarito.KioskServices.Proxy
{
	internal class InventoryItem : IInventoryItem
	{

	    #region Properties

	    public int? Deck { get; set; }
		
		public int? Slot { get; set; }

        public string Barcode { get; set; }

        public InventoryItemStatus Status { get; set; }
	    
        #endregion
	}
}
