/*
 * Constructing the object registers the executing assembly for COM, or unregisters it when the
 * flag is false.
 */
using System.Reflection;
using System.Runtime.InteropServices;

namespace RedVs
{
	public class RemoteRegisterer : System.MarshalByRefObject
	{
		public RemoteRegisterer (bool fRegister) 
		{
			Register(fRegister); 
		}

		private void Register(bool fRegister) 
		{
			Assembly assembly = 
				Assembly.GetExecutingAssembly();   // Get self.
			RegistrationServices RegSvc = new RegistrationServices();
			if (fRegister) 
			{
				// SetCodeBase records the assembly's file path in the registry so COM can locate
				// it.
				RegSvc.RegisterAssembly(assembly, AssemblyRegistrationFlags.SetCodeBase);
			}
			else
			{
				RegSvc.UnregisterAssembly(assembly);
			}
		}
	}
}
