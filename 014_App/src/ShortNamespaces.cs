// The short namespaces that 014's files import (using s; using x; using W;). Each caller imports
// the namespace as well as the classes it names, which stand in 013 under the names the callers'
// aliases give (e.g. EvaluationResult = App.Elements.ElementRunSpace); so each namespace is
// declared here, holding what no other namespace holds.

/// <summary>Imported by the harvesting, selector and collection-wrapper files of 014.</summary>
namespace s
{
}

/// <summary>Imported by the sequence, rule-reference and name value provider files of 014.</summary>
namespace x
{
}

/// <summary>Imported by 014's reference index and 013's regulator definition.</summary>
namespace W
{
}
