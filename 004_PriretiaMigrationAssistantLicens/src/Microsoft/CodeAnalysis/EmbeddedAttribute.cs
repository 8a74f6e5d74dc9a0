/*
 * Declares an empty, sealed attribute class visible only within this assembly.
 */
using System;

namespace Microsoft.CodeAnalysis;

internal sealed class EmbeddedAttribute : Attribute { }
