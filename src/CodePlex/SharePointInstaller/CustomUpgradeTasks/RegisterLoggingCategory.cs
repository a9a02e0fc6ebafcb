/*
 * Writes one informational message through the connector's log service, but only on SharePoint
 * 14.0. Execute creates a separate AppDomain and creates an Executor inside it through
 * CreateInstanceAndUnwrap. Because Executor is a MarshalByRefObject, the call runs in that domain,
 * so the connector assemblies load there. Executor catches every exception and returns it inside a
 * Serializable Result, which is copied back by value. Execute turns a failed Result into an
 * InstallException and unloads the domain in finally on every path.
 */
using System;
using System.Reflection;
using Microsoft.SharePoint.Administration;

namespace CodePlex.SharePointInstaller.CustomUpgradeTasks
{
	internal sealed class RegisterLoggingCategory : InstallProcessControl.Command
	{
		private const string AssemblyName2010 = "Atlassian.Confluence.SharePoint.Version2010, Version=1.0.0.0, Culture=neutral, PublicKeyToken=96f82bd35ec392e7, processorArchitecture=MSIL";
		private const string AssemblyNameShared = "Atlassian.Confluence.SharePoint, Version=1.0.0.0, Culture=neutral, PublicKeyToken=96f82bd35ec392e7, processorArchitecture=MSIL";
		private const string LogServiceType = "Atlassian.Confluence.SharePoint.Version2010.Services.Internal.LogService2010";
		private const string TraceSeverityType = "Atlassian.Confluence.SharePoint.Services.TraceSeverity";
		private const string DiagnosticsCategoryType = "Atlassian.Confluence.SharePoint.Services.DiagnosticsCategory";

		public RegisterLoggingCategory(InstallProcessControl parent)
			: base(parent)
		{
		}

		internal override string Description
		{
			get { return "Registering diagnostic category for SharePoint Connector"; }
		}

		protected internal override bool Execute()
		{
			// Any other version, for example "12.0", returns true without creating a domain.
			if (SystemCheckControl.SystemCheck.VersionNumber != "14.0") return true;

			AppDomain domain = null;
			try
			{
				domain = AppDomain.CreateDomain("RegisterLoggingCategoryTask");
				// The Executor type is looked up in the currently executing assembly, and the
				// caller receives a proxy to the object in the new domain.
				Executor executor = domain.CreateInstanceAndUnwrap(Assembly.GetExecutingAssembly().FullName, typeof(Executor).FullName) as Executor;
				Result result = executor.Execute();
				// This InstallException is also caught by the catch below, which wraps it once
				// more.
				if (result.Exception != null)
					throw new InstallException(result.Exception.Message, result.Exception);

				return result.Outcome;
			}
			catch (Exception ex)
			{
				throw new InstallException(ex.Message, ex);
			}
			finally
			{
				// The domain is set only after CreateDomain succeeds, so a failure there skips the
				// unload.
				if (domain != null)
					AppDomain.Unload(domain);
			}
		}

		public class Executor : MarshalByRefObject
		{
			public Result Execute()
			{
				try
				{
					Assembly logServiceAssembly = Assembly.Load(AssemblyName2010);
					Type logServiceType = logServiceAssembly.GetType(LogServiceType);
					// All types are found by name at run time, so this assembly has no
					// compile-time reference to the connector assemblies.
					object logService = Activator.CreateInstance(logServiceType);
					Assembly serviceInterfaceAssembly = Assembly.Load(AssemblyNameShared);
					Type traceSeverityType = serviceInterfaceAssembly.GetType(TraceSeverityType);
					Type diagnosticsCategoryType = serviceInterfaceAssembly.GetType(DiagnosticsCategoryType);
					// Enum.Parse turns the member names into values of enum types that are only
					// available through reflection.
					object infoEvent = Enum.Parse(traceSeverityType, "InformationEvent");
					object settings = Enum.Parse(diagnosticsCategoryType, "ConfluenceSettings");
					// GetMethod by name alone throws AmbiguousMatchException if LogMessage has
					// overloads. Any such exception ends up in the Result.
					MethodInfo logMessage = logServiceType.GetMethod("LogMessage");
					logMessage.Invoke(logService, new object[] { infoEvent,
						settings, 
						"Successfully initialised the Confluence SharePoint Connector diagnostics category." });

					return new Result();
				}
				catch (Exception exc)
				{
					return new Result(exc);
				}
			}
		}

		/// <summary>
		/// Serializable lets a Result and its Exception cross the AppDomain boundary as a copy.
		/// </summary>
		[Serializable]
		public class Result
		{
			public Result()
			{
				this.Outcome = true;
			}

			public Result(Exception e)
			{
				this.Outcome = false;
				this.Exception = e;
			}

			public bool Outcome { get; private set; }
			public Exception Exception { get; private set; }
		}
	}
}
