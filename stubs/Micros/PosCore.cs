// Stand-in for the POS host's extensibility SDK (the PosCore part), which can't be had here.
// It holds only the members the extension uses, as plain members: no logic of the host is rebuilt.
using System;
using System.Collections.Generic;

namespace Micros.PosCore.Extensibility
{
    public interface IExecutionContext
    {
    }

    public abstract class ExtensibilityAssemblyBase
    {
        protected ExtensibilityAssemblyBase(IExecutionContext context)
        {
        }

        public virtual void Destroy()
        {
        }
    }

    public interface IExtensibilityAssemblyFactory
    {
        ExtensibilityAssemblyBase Create(IExecutionContext context);
        void Destroy(ExtensibilityAssemblyBase app);
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ExtensibilityMethodAttribute : Attribute
    {
    }

    public enum EventProcessingInstruction
    {
        Continue
    }

    public class EventMonitorArgs : EventArgs
    {
        public int EventID { get; set; }
    }

    public class ExtensibilityDataInfo
    {
        /// <summary>
        /// This stub drops name, info and data; the host's class keeps them for the check detail it
        /// describes.
        /// </summary>
        public ExtensibilityDataInfo(string name, string info, byte[] data)
        {
        }

        public void SetPrintOnDisplayOnly()
        {
        }
    }
}

namespace Micros.PosCore.Extensibility.Ops
{
    public class CheckDetailItem
    {
        public int DetailLink { get; set; }
        public int VoidLink { get; set; }
        public string Name { get; set; }
        public int ObjectNumber { get; set; }
        public decimal Total { get; set; }
    }

    public class DetailTaxDataPerRate
    {
        public bool Inclusive { get; set; }
        public decimal Tax { get; set; }
    }

    public class DetailTaxData
    {
        public List<DetailTaxDataPerRate> ActiveRates { get; set; } = new List<DetailTaxDataPerRate>();

        public IEnumerable<DetailTaxDataPerRate> GetActiveTaxRateData()
        {
            return ActiveRates;
        }
    }

    public class MenuItemDetail : CheckDetailItem
    {
        public int MiObjNum { get; set; }
        public int MajGrpObjNum { get; set; }
        public decimal DecimalSalesCount { get; set; }
        public DetailTaxData TaxData { get; set; } = new DetailTaxData();
    }

    public class DiscountDetail : CheckDetailItem
    {
    }

    public class TenderMediaDetail : CheckDetailItem
    {
    }
}

namespace Micros.PosCore.Common
{
    public class CommandResult
    {
        public bool IsSuccess { get; set; }
        public bool IsFailed => !IsSuccess;
    }
}
