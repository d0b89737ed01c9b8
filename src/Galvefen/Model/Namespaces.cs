// Galvefen.Model.Enum and Galvefen.Model.Pricing are imported by YieldCurveImpl and BaseVolSurface,
// which use no type of theirs: the namespaces only have to exist.
namespace Galvefen.Model.Enum { }
namespace Galvefen.Model.Pricing { }
