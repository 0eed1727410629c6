//
// AssemblyInfo.cs
//
using System;
using System.Diagnostics;

namespace PooledBuffers {
  [System.Diagnostics.ConditionalAttribute("COMPILE_TIME_ONLY")]
  [System.AttributeUsage(System.AttributeTargets.Method, AllowMultiple = false, Inherited = false)]   
  sealed class CompileTimeOnlyNameAttribute : System.Attribute
  {
    public int Limit = 16;
    public bool Enabled = true;
    internal CompileTimeOnlyNameAttribute(string message) { }
  }
}

namespace PooledBuffers {
	[System.Diagnostics.ConditionalAttribute("COMPILE_TIME_ONLY")]
	[System.AttributeUsage(System.AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
	sealed class CompileTimeOnlyDataAttribute : System.Attribute
	{
		public int Limit = 16;
		public bool Enabled = true;
		internal CompileTimeOnlyDataAttribute(byte[] data) { }
	}
}
