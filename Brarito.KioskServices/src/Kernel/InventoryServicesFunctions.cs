/*
 * Bridges Lua scripts to the inventory service for returns, inventory snapshots, rental counts,
 * unplayable and fraud marks, and batch disc actions. Each entry resolves the inventory and
 * callback services and returns silently if either is missing, and replies become Lua tables
 * queued as ResultCallbackEntry objects. Lua input is converted to .NET shapes before sending:
 * snapshots turn item tables into IInventoryItem objects made by the service, disc actions turn
 * positional records into dictionaries, and returns parse the script's time string. Invalid items
 * and barcodes are logged as warnings and skipped rather than failing the whole call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Brarito.Core;
using Brarito.KioskEngine.ComponentModel;
using Brarito.KioskServices.Proxy.ComponentModel;
using Brarito.Lua;

namespace Brarito.KioskServices.Kernel {
  internal static class InventoryServicesFunctions
  {
    #region Methods
    [KernelFunction( Name = "kernel.invsvcs_return" )]
    internal static void Return( string storeNumber, string returnType, string barcode, int deck, int slot, string returnTime )
    {
      // Passes a null callback, so the return is sent with no Lua reply.
      InventoryServicesFunctions.InnerReturn( storeNumber, returnType, barcode, deck, slot, returnTime, null );
    }

    [KernelFunction( Name = "kernel.invsvcs_return2" )]
    internal static void Return( string storeNumber, string returnType, string barcode, int deck, int slot, string returnTime, LuaFunction callback )
    {
      InventoryServicesFunctions.InnerReturn( storeNumber, returnType, barcode, deck, slot, returnTime, callback );
    }

    [KernelFunction( Name = "kernel.invsvcs_snapshot" )]
    internal static void Snapshot( string storeNumber, LuaTable items )
    {
      // InnerSnapshot fills this list, which is then handed to the service as a read-only view.
      var inventoryItems = new List<IInventoryItem>();
      var service = ServiceLocator.Instance.GetService<IInventoryServices>();
      if ( service == null )
        return;
      InventoryServicesFunctions.InnerSnapshot( storeNumber, items, inventoryItems );
      // Uses the service's Snapshot call with no callback, while the overload below uses
      // SnapshotImmediate. An empty list is still sent when every item was skipped.
      service.Snapshot( storeNumber, inventoryItems.AsReadOnly(), null );
    }

    [KernelFunction( Name = "kernel.invsvcs_snapshotimmediate" )]
    internal static void Snapshot( string storeNumber, LuaTable items, LuaFunction callback )
    {
      var inventoryItems = new List<IInventoryItem>();
      var service = ServiceLocator.Instance.GetService<IInventoryServices>();
      if ( service == null )
        return;

      var callbackService = Core.ServiceLocator.Instance.GetService<ICallbackService>();
      if ( callbackService == null )
        return;

      RemoteServiceCallback remoteServiceCallback = null;
      if ( callback != null )
        remoteServiceCallback = result => callbackService.EnqueueCallback( new ResultCallbackEntry
        {
          Function = callback,
          Parameters = new LuaTable[1]
          {
            result.AsTable()
          }
        } );
      // Items are converted after the callback is built, so a missing callback service means no
      // snapshot is sent at all.
      InventoryServicesFunctions.InnerSnapshot( storeNumber, items, inventoryItems );
      service.SnapshotImmediate( storeNumber, inventoryItems.AsReadOnly(), remoteServiceCallback );
    }

    [KernelFunction( Name = "kernel.invsvcs_getrentalcount" )]
    internal static void GetRentalCount( string storeNumber, LuaFunction completeCallback )
    {
      var service = ServiceLocator.Instance.GetService<IInventoryServices>();
      if ( service == null )
        return;
      var callbackService = Core.ServiceLocator.Instance.GetService<ICallbackService>();
      if ( callbackService == null )
        return;
      // Here the callback is wrapped unconditionally, unlike the optional-callback functions
      // above.
      service.GetRentalCount( storeNumber, result => callbackService.EnqueueCallback( new ResultCallbackEntry
      {
        Function = completeCallback,
        Parameters = new LuaTable[]
        {
          result.AsTable()
        }
      } ) );
    }

    [KernelFunction( Name = "kernel.markasunplayable" )]
    internal static void MarkAsUnplayable( string storeNumber, string barcode, string email, string returnTime, LuaFunction completeCallback )
    {
      var service = ServiceLocator.Instance.GetService<IInventoryServices>();
      if ( service == null )
        return;

      var callbackService = Core.ServiceLocator.Instance.GetService<ICallbackService>();
      if ( callbackService == null )
        return;

      // Barcode, email and returnTime are passed as the script's strings without parsing, unlike
      // in InnerReturn.
      service.MarkAsUnplayable( storeNumber, barcode, email, returnTime, result => callbackService.EnqueueCallback( new ResultCallbackEntry
      {
        Function = completeCallback,
        Parameters = new LuaTable[]
          {
            result.AsTable()
          }
      } ) );
    }

    [KernelFunction( Name = "kernel.updatefraudstatus" )]
    internal static void UpdateFraudStatus( string storeNumber, string barcode, string isFraud, string readTime, LuaFunction completeCallback )
    {
      var service = ServiceLocator.Instance.GetService<IInventoryServices>();
      if ( service == null )
        return;

      var callbackService = Core.ServiceLocator.Instance.GetService<ICallbackService>();
      if ( callbackService == null )
        return;

      // isFraud and readTime stay strings, and the service receives them exactly as the script
      // passed them.
      service.UpdateFraudStatus( storeNumber, barcode, isFraud, readTime, result => callbackService.EnqueueCallback( new ResultCallbackEntry
      {
        Function = completeCallback,
        Parameters = new LuaTable[]
          {
            result.AsTable()
          }
      } ) );
    }

    [KernelFunction( Name = "kernel.fmadiscaction" )]
    internal static void FmaDiscAction( string storeNumber, string username, string jobName, string jobTimeStamp, LuaTable barcode_list, LuaFunction completeCallback )
    {
      var service = ServiceLocator.Instance.GetService<IInventoryServices>();
      if ( service == null )
        return;

      var callbackService = Core.ServiceLocator.Instance.GetService<ICallbackService>();
      if ( callbackService == null )
        return;

      var barcodeList = new List<Dictionary<string, string>>();

      // Treats barcode_list as a Lua array, reading indices 1 through the key count, so the table
      // must use consecutive integer keys starting at 1.
      for ( int i = 1; i <= barcode_list.Keys.Count; i++ )
      {
        // Each record is positional, with slot 1 holding the barcode and slot 2 the action.
        // Example: {{"A1","Remove"},{"B2","Keep"}} yields two dictionaries,
        // Barcode=A1/Action=Remove and Barcode=B2/Action=Keep.
        var record = (LuaTable)barcode_list[i];

        var dict = new Dictionary<string, string>();
        // A value that is not a string becomes null through the as cast rather than throwing.
        dict.Add( "Barcode", record[1] as String );
        dict.Add( "Action", record[2] as String );

        barcodeList.Add( dict );
      }

      service.FmaDiscAction( storeNumber, username, jobName, jobTimeStamp, barcodeList, result => callbackService.EnqueueCallback( new ResultCallbackEntry
      {
        Function = completeCallback,
        Parameters = new LuaTable[]
          {
            result.AsTable()
          }
      } ) );
    }

    private static void InnerReturn( string storeNumber, string returnType, string barcode, int deck, int slot, string returnTime, LuaFunction callback )
    {
      var service = ServiceLocator.Instance.GetService<IInventoryServices>();
      if ( service == null )
        return;
      // An empty barcode is rejected before the callback service is checked, so the script's
      // callback is never queued for it.
      if ( string.IsNullOrEmpty( barcode ) )
      {
        Core.LogHelper.Instance.Log( "A null or empty string was passed for barcode in InventoryServicesFunctions.Return; skipping message enqueue.", LogEntryType.Warning );
        return;
      }

      var callbackService = Core.ServiceLocator.Instance.GetService<ICallbackService>();
      if ( callbackService == null )
        return;

      RemoteServiceCallback remoteServiceCallback = null;
      if ( callback != null )
        remoteServiceCallback = result => callbackService.EnqueueCallback( new ResultCallbackEntry
        {
          Function = callback,
          Parameters = new LuaTable[]
          {
            result.AsTable()
          }
        } );
      DateTime parsedReturnTime;
      // Parses with the current culture and treats times without a zone as local. Example: "not a
      // time" fails, is logged, and the current local time is used instead.
      if ( !DateTime.TryParse( returnTime, null, DateTimeStyles.AssumeLocal, out parsedReturnTime ) )
      {
        LogHelper.Instance.Log( "Invalid date time passed to InnerReturn : {0}.", returnTime );
        parsedReturnTime = DateTime.Now;
      }
      // The time is sent as a string again through ToString in the current culture, and an
      // unrecognized returnType is given ReturnType.KioskReturn as the fallback.
      service.Return( storeNumber, Enum<ReturnType>.ParseIgnoringCase( returnType, ReturnType.KioskReturn ), barcode, deck, slot, parsedReturnTime.ToString(), remoteServiceCallback );
    }

    private static void InnerSnapshot( string storeNumber, LuaTable items, List<IInventoryItem> inventoryItems )
    {
      var service = ServiceLocator.Instance.GetService<IInventoryServices>();
      // A null items table leaves the list empty for the caller.
      if ( service == null || items == null )
        return;
      // The outer table is disposed when this method ends, even when an item throws, so scripts
      // must not reuse it after the call.
      using var outerTable = items;
      // Keys need not be sequential, because every value is visited and any value that is not a
      // table is logged and skipped.
      foreach ( object key in items.Keys )
      {
        var table = items[key] as LuaTable;
        if ( table == null )
        {
          Core.LogHelper.Instance.Log( string.Format( "InventoryServicesFunctions.InnerShapshot unable to cast item key {0} to a LuaTable; skipping this item.", key ), LogEntryType.Warning );
        }
        else
        {
          // Each item table is disposed when it is done, whether it is accepted, skipped or throws.
          using var itemTable = table;
          var deckObj = table["deck"];
          // Deck and slot stay null when the field is absent. Present values go through
          // Convert.ToInt32, so a Lua number 3 becomes 3 and a non-numeric string throws.
          int? deck = new int?();
          if ( deckObj != null )
            deck = Convert.ToInt32( deckObj );
          var slotObj = table["slot"];
          int? slot = new int?();
          if ( slotObj != null )
            slot = Convert.ToInt32( slotObj );
          // Convert.ToString turns a missing barcode into an empty string, which the next check
          // skips, and deck and slot appear in the warning to locate the item.
          string barcode = Convert.ToString( table[ "barcode" ] );
          if ( string.IsNullOrEmpty( barcode ) )
          {
            Core.LogHelper.Instance.Log( string.Format( "A null or empty barcode was passed into InventoryServicesFunctions.Snapshot where deck = {0} and slot = {1}; skipping this item.", deck, slot ), LogEntryType.Warning );
          }
          else
          {
            // A missing or unrecognized status is given InventoryItemStatus.In as the fallback,
            // and the item object itself is built by the service.
            inventoryItems.Add( service.CreateInventoryItem( barcode, deck, slot, Enum<InventoryItemStatus>.ParseIgnoringCase( Convert.ToString( table[ "status" ] ), InventoryItemStatus.In ) ) );
          }
        }
      }
    }
    #endregion
  }
}
