// Namespaces that using lines of this code name although it takes no type from them; declared
// here so that those lines compile.
namespace Sony.RaldaVo.TextGen.Core
{
}

namespace Sony.RaldaVo.TextGen.CorePrimitives.ImportExport
{
}

namespace Sony.RaldaVo.TextGen.CoreGraphics.PrimitiveLibrary
{
}
