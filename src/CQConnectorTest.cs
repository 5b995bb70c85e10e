using IKVM.Attributes;
using ikvm.@internal;
using java.io;
using java.lang;
using java.util;
using java.util.concurrent.locks;
using org.apache.http.annotation;
using org.json.simple;
using System;
using System.Runtime.CompilerServices;
using Class = java.lang.Class;

/// <summary>
/// Console entry point that builds the connection arguments (each given argument replaces the
/// default at its position), logs in through a connector and prints whether the connection
/// succeeded; any exception is caught and its stack trace printed to standard output.
/// </summary>
public class CQConnectorTest
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	public CQConnectorTest()
	{
	}

	/// <summary>
	/// The C# entry point hands on to the Java-style main.
	/// </summary>
	public static void Main(string[] args)
	{
		main(args);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	[LineNumberTable(new byte[] { 159, 140, 130, 191, 17, 254, 80, 3, 98, 145 })]
	public static void main(string[] args)
	{
		try
		{
			// Order is server name, repository URL, user, password and workspace name.
			string[] connectorArgs = new string[]
			{
				"aemserver",
				"http://cq-author.example:4502/crx/server",
				"admin",
				"<password>",
				"crx.default",
			};
			// An argument replaces the value at its position, so a run can point at another server.
			for (int i = 0; i < args.Length && i < connectorArgs.Length; i++)
			{
				connectorArgs[i] = args[i];
			}
			CQConnectorInterface cqConnectorInterface = new CQConnectorInterface();
			bool connected = cqConnectorInterface.CreateCRXSession(connectorArgs[0], connectorArgs[1], connectorArgs[2], connectorArgs[3], connectorArgs[4], "", false, false, false);
			java.lang.System.@out.println(connected ? "Connection succeeded" : "Connection failed: " + cqConnectorInterface.GetErrorMessage());
		}
		catch (System.Exception ex)
		{
			java.lang.System.@out.println(CQConnectorInterface.getStackTrace(ex));
		}
	}
}
