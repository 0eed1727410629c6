// The short namespaces that 013's files import (using X; using w;). Each caller imports the
// namespace as well as the classes it names; so each namespace is declared here, holding what no
// other namespace holds.

/// <summary>Imported by the transfer node and its run-time data.</summary>
namespace X
{
}

/// <summary>Imported by ObjectInstance.</summary>
namespace w
{
}
