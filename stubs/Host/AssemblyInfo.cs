// Stand-in for SharePoint Server 2013: the host program's assembly attributes.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("AldaTec.Tests")]
