// Placeholders for namespaces that src/ imports from outside libraries without using anything in them.
namespace Zios { internal static class Placeholder { } }
namespace Prime31 { internal static class Placeholder { } }
namespace ArabicSupport { internal static class Placeholder { } }
