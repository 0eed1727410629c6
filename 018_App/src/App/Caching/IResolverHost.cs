using System;
using System.CodeDom.Compiler;
using FenleVio;

namespace App.Caching;

internal interface IResolverHost : IDisposable
{
    AgentStatistics.ModelContext ApplicationContext { get; }
    Func<RunReplicationRequest, TempDirectory> RequestToResolverFunc { get; }
    void NotifyNodeFinished();
}

[Flags]
[GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
internal enum ShareFlags : uint
{
    Share2 = 2,
    Share128 = 128,
    Share8 = 8,
    Share16 = 16,
    Share4 = 0x4,
    Share1 = 1,
    Share64 = 64,
    Share3 = 3,
    ShareRead = 0x2,
    ShareNone1 = 0x1,
    ShareWrite = 0x4,
    ShareDelete = 0x8,
    ShareZero = 0x0
}
