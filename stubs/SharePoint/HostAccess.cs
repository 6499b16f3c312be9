// Stand-in only: the host (stubs/Host) sets the farm up and serves SharePoint's own pages through
// the stand-in's internal members (feature elements, web part pages, the timer), as SharePoint's
// own front end reaches into its object model.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("CysaRix.Host")]
