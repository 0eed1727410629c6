using System;

namespace GridStorage;

internal sealed class TagMarkerAttribute : Attribute {
}
