/*
 * Log of the document layer, written to System.Diagnostics.Trace with the module name as category.
 * An instance logs the entry of a method when created and its exit when disposed, so a using block
 * around a method body traces both.
 */
using System;
using System.Text;

namespace TalleRia.InterActive.Internal
{
	public class TextDocumentLog : IDisposable
	{
		private readonly string module;
		private readonly string className;
		private readonly string method;

		public TextDocumentLog(string module, string className, string method, params object[] paramList)
		{
			this.module = module;
			this.className = className;
			this.method = method;
			Write(module, SmIaErrorLevel.Debug, className, method, "enter" + Format(paramList));
		}

		public void Dispose()
		{
			Write(module, SmIaErrorLevel.Debug, className, method, "exit");
		}

		public static void MethodTrace(string module, string className, string method, params object[] paramList)
		{
			Write(module, SmIaErrorLevel.Debug, className, method, "call" + Format(paramList));
		}

		public static void Trace(string module, string className, string method, string text, SmIaErrorLevel level)
		{
			Write(module, level, className, method, text);
		}

		private static string Format(object[] paramList)
		{
			StringBuilder sb = new StringBuilder();
			if (paramList != null)
			{
				foreach (object p in paramList)
				{
					sb.Append(' ').Append(p == null ? "null" : p.ToString());
				}
			}
			return sb.ToString();
		}

		private static void Write(string module, SmIaErrorLevel level, string className, string method, string text)
		{
			System.Diagnostics.Trace.WriteLine(String.Format("[{0}] {1}.{2}: {3}", level, className, method, text), module);
		}
	}
}
