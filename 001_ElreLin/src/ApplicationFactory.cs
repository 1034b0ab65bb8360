/*
 * Implements the extensibility factory interface: Create wraps the given execution context in a
 * new Application, and Destroy calls Destroy on the instance it is handed.
 */
using Base = Micros.PosCore.Extensibility;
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
