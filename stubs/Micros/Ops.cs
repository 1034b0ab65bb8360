// Stand-in for the POS host's extensibility SDK (the Ops part), which can't be had here.
// It holds only the members the extension uses, as plain members: the host fills them in and raises
// the events; no logic of the host is rebuilt.
using System;
using System.Collections.Generic;
using Micros.PosCore.Common;
using Micros.PosCore.Extensibility;
using Micros.PosCore.Extensibility.Ops;

namespace Micros.Ops
{
    public enum OpsCommandType
    {
        AddDiscountObjectNumberPercentage,
        AddTenderMedia,
        ChecknameNew,
        ChecknameRecalled,
        DetailLinkRetrieve,
        VoidDetailLink
    }

    public class OpsCommand
    {
        public OpsCommand(OpsCommandType type)
        {
            Type = type;
        }

        public OpsCommandType Type { get; }
        public string Arguments { get; set; }
        public long Number { get; set; }
        public string Text { get; set; }

        public string ToStringForActivityLog()
        {
            return Type + " " + Number + " " + Text + " " + Arguments;
        }
    }
}

namespace Micros.Ops.Extensibility
{
    public delegate EventProcessingInstruction OpsEventHandler<TArgs>(object sender, TArgs args) where TArgs : EventMonitorArgs;

    public class OpsCommandEventArgs : EventMonitorArgs
    {
        public object Command { get; set; }
    }

    public class OpsTmedEventArgs : EventMonitorArgs
    {
        public int VoidDetailLink { get; set; }
    }

    public class OpsMenuItemEventArgs : EventMonitorArgs
    {
        public decimal Total { get; set; }
    }

    public class OpsItemDoneEventArgs : EventMonitorArgs
    {
    }

    public class OpsPickUpCheckEventArgs : EventMonitorArgs
    {
    }

    public class OpsCancelOrderEventArgs : EventMonitorArgs
    {
    }

    public class OpsMenuItemDetail : MenuItemDetail
    {
        public List<MenuItemDetail> Condiments { get; set; } = new List<MenuItemDetail>();
        public List<MenuItemDetail> ComboSides { get; set; } = new List<MenuItemDetail>();
    }

    public class OpsDiscountDetail : DiscountDetail
    {
        public List<int> MenuItemDetailLinks { get; set; } = new List<int>();
    }

    public class OpsTenderMediaDetail : TenderMediaDetail
    {
    }

    public class OpsExtensibilityDataDetail : CheckDetailItem
    {
        public string ExtensibilityAppName { get; set; }
        public byte[] BinaryData { get; set; }
        public int Status { get; set; }
    }

    public class CustomerDetails
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
    }

    public class OpsCheck
    {
        public int CheckNumber { get; set; }
        public string Guid { get; set; }
        public int DiningTableID { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Tax { get; set; }
        public decimal Other { get; set; }
        public decimal AutoServiceCharge { get; set; }
        public decimal Payment { get; set; }
        public CustomerDetails CustomerDetails { get; set; }

        /// <summary>
        /// Does nothing in this stub; in the host this attaches the extensibility data to the
        /// current check.
        /// </summary>
        public void AddExtensibilityData(ExtensibilityDataInfo data)
        {
        }
    }

    public class OpsContext
    {
        public OpsCheck Check { get; set; }
        public List<CheckDetailItem> CheckDetail { get; set; } = new List<CheckDetailItem>();
        public string CheckName { get; set; }
        public int CurrentChildItem { get; set; }
        public int CurrentChildsParentItem { get; set; }
        public string EntryArea { get; set; }
        public string CurrentCurrencySymbol { get; set; }
        public bool CurrencySymbolOnRight { get; set; }
        public int TransEmployeeID { get; set; }
        public string TransEmployeeFirstName { get; set; }
        public string TransEmployeeLastName { get; set; }
        public string TransEmployeeFullName { get; set; }
        public string Version { get; set; }

        public string CurrencyToString(decimal value, int decimals)
        {
            return value.ToString("N" + decimals);
        }

        /// <summary>
        /// Always reports success in this stub without running the command, while the host carries
        /// the command out and can report failure.
        /// </summary>
        public CommandResult ProcessCommand(OpsCommand command)
        {
            return new CommandResult { IsSuccess = true };
        }

        /// <summary>
        /// Shows nothing in this stub; the host displays the message to the workstation operator.
        /// </summary>
        public void ShowMessage(string message)
        {
        }

        /// <summary>
        /// Shows nothing in this stub; the host displays the error to the operator.
        /// </summary>
        public void ShowError(string message)
        {
        }
    }

    public class OpsExtensibilityApplication : ExtensibilityAssemblyBase
    {
        public OpsExtensibilityApplication(IExecutionContext context)
          : base(context)
        {
        }

        public OpsContext OpsContext { get; set; }

        public event OpsEventHandler<OpsMenuItemEventArgs> OpsMiEvent;
        public event OpsEventHandler<OpsItemDoneEventArgs> OpsItemDoneEvent;
        public event OpsEventHandler<OpsTmedEventArgs> OpsTmedVoidEvent, OpsFinalTenderEvent;
        public event OpsEventHandler<OpsPickUpCheckEventArgs> OpsPickUpCheckEvent;
        public event OpsEventHandler<OpsCommandEventArgs> OpsCommandPreviewEvent;
        public event OpsEventHandler<OpsCancelOrderEventArgs> OpsCancelOrderEvent;
        public event OpsEventHandler<EventMonitorArgs>
            OpsActiveKitchenThemeEvent, OpsAddCheckEvent, OpsAddCheckEventPreview, OpsAdjustClosedCheckEvent,
            OpsAdjustClosedCheckEventPreview, OpsAsciiDataEvent, OpsAsciiDataPreviewEvent,
            OpsAssignCashDrawerEvent, OpsAsyncExtensibilityMessage, OpsAuthorizationEvent,
            OpsAuthorizationPreviewEvent, OpsAutomaticDiscountEvent, OpsBackupKdsActiveEvent,
            OpsBeginCheckEvent, OpsBeginCheckEventPreview, OpsCMBankDepositReferenceEntryEvent,
            OpsCancelOrderEventPreview, OpsChangeDueEvent, OpsChangeServingPeriodEvent,
            OpsChangeServingPeriodPreviewEvent, OpsCheckCashDrawerEvent, OpsCheckForOpenChecksEvent,
            OpsClockEvent, OpsClockInEvent, OpsClockInPreviewEvent, OpsClockOutEvent, OpsClockOutPreviewEvent,
            OpsCloseCashDrawerEvent, OpsCloseCheckEvent, OpsCloseCheckEventPreview, OpsCommandEvent,
            OpsCreditCardAuthorizationEvent, OpsCreditCardAuthorizationPreviewEvent,
            OpsCustomOrderDeviceEventArgs, OpsCustomReceiptEvent, OpsDatabaseTablesChangedEvent,
            OpsDetailFormatQueryEvent, OpsDiscountEngineEvent, OpsDiscountEnginePreviewEvent,
            OpsDiscountOverrideEvent, OpsDscCancelledEvent, OpsDscCancelledVoidEvent, OpsDscEvent,
            OpsDscPreviewEvent, OpsDscVoidEvent, OpsDscVoidPreviewEvent, OpsErrorMessageEvent,
            OpsEventsEndEvent, OpsEventsEndPreviewEvent, OpsEventsSelectEvent, OpsEventsSelectPreviewEvent,
            OpsEventsStartEvent, OpsEventsStartPreviewEvent, OpsExitEvent, OpsExitSimEvent,
            OpsExtensibilityCancelledEvent, OpsExtensibilityCancelledVoidEvent, OpsExtensibilityEvent,
            OpsExtensibilityPreviewEvent, OpsExtensibilityVoidEvent, OpsExtensibilityVoidPreviewEvent,
            OpsFormatCheckNumberEvent, OpsInitEvent, OpsItemSelectedEvent, OpsMiCancelledEvent,
            OpsMiCancelledReturnEvent, OpsMiCancelledVoidEvent, OpsMiPreviewEvent, OpsMiReturnEvent,
            OpsMiReturnPreviewEvent, OpsMiVoidEvent, OpsMiVoidPreviewEvent, OpsNavigationItemSelectedEvent,
            OpsNewTransactionEvent, OpsNoSaleEvent, OpsNoSalePreviewEvent, OpsOpenCashDrawerEvent,
            OpsOrderTypeChangedEvent, OpsOrderTypeChangedPreviewEvent, OpsPageLoadedEvent,
            OpsPickUpCheckEventPreview, OpsPickupLoanEvent, OpsPickupLoanPreviewEvent, OpsPrinterDataEvent,
            OpsReadyEvent, OpsReceiptCountEvent, OpsReopenClosedCheckEvent, OpsReopenClosedCheckEventPreview,
            OpsReportGeneratedEvent, OpsReportGeneratedPreviewEvent, OpsReprintClosedCheckEvent,
            OpsReprintClosedCheckEventPreview, OpsSelectedItemChangedEvent, OpsSelectedItemCompleteQueryEvent,
            OpsShiftIncrementEvent, OpsSignInEvent, OpsSignInPreviewEvent, OpsSignOutEvent,
            OpsSignOutPreviewEvent, OpsStartSimEvent, OpsSvcCancelledEvent, OpsSvcCancelledVoidEvent,
            OpsSvcEvent, OpsSvcPreviewEvent, OpsSvcTotalEvent, OpsSvcTotalPreviewEvent, OpsSvcVoidEvent,
            OpsSvcVoidPreviewEvent, OpsSystemCancelOrderEvent, OpsSystemCancelOrderPreviewEvent,
            OpsTaxDueEvent, OpsTimerEvent, OpsTmedEvent, OpsTmedPreviewEvent, OpsTmedVoidPreviewEvent,
            OpsTndrEvent, OpsTndrPreviewEvent, OpsTotalDueEvent, OpsTransactionCancelEvent,
            OpsTransactionCancelPreviewEvent, OpsTransferCheckEvent, OpsTransferCheckEventPreview,
            OpsUnassignCashDrawerEvent, OpsVoidCheckEvent, OpsVoidCheckEventPreview, OpsVoidClosedCheckEvent,
            OpsVoidClosedCheckEventPreview, OpsVoidReasonEvent, OpsVoucherEvent, OpsWeighedMiEvent,
            OpsWorkstationDownEvent, OpsWorkstationUpEvent;
    }
}
