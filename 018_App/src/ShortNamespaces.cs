// The short namespaces that 018's files import (using U; using u; using Q; using o;). Each
// caller imports the namespace as well as the classes it names, which stand in 013 under the
// names the callers' aliases give (e.g. Token = App.Tokens.TokenRunSpace); so each namespace
// is declared here, holding what no other namespace holds.

/// <summary>Imported by the run-space, allocation, flow and provider files of 018.</summary>
namespace U
{
}

/// <summary>Imported by the allocation, flow and provider files of 018.</summary>
namespace u
{
}

/// <summary>Imported by the allocation, flow, processing and provider files of 018.</summary>
namespace Q
{
}

/// <summary>Imported by the parameter, processing and sorting files of 018.</summary>
namespace o
{
}
