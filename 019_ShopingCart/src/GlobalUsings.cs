// The shop's files use the entity classes without importing their namespaces: the SPMetal designer's
// (CysaRix.SP.Linq, which the generated list classes name) and the generated list classes'
// (ShopingCart.ControlTemplates); and they name the views' enum both plainly and as
// ShopingCart.Controls.ListHelpers.WebPartView.
global using CysaRix.SP.Linq;
global using ShopingCart.ControlTemplates;
global using WebPartView = ShopingCart.Controls.ListHelpers.WebPartView;
