using System;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using Micros.PosCore.Diagnostic;
using MSR = Micros.PosCore.DeviceServices.Common.MSR;
using Base = Micros.PosCore.Extensibility;
using Retail = MICROS.Retail;
using Env = Micros.PosCore.Environment;
using Micros.Ops;
using Micros.Ops.Extensibility;
using Micros.PosCore.Extensibility;
namespace ElreLin
{
    public class ApplicationFactory : Base.IExtensibilityAssemblyFactory
    {
        public Base.ExtensibilityAssemblyBase Create(Base.IExecutionContext context)
        {
            return new Application(context);
        }

        public void Destroy(Base.ExtensibilityAssemblyBase app)
        {
            app.Destroy();
        }
    }
}
