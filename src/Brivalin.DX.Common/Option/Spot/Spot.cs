namespace Brivalin.DX.Common.Option.Spot { }
