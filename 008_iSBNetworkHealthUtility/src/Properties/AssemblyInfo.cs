using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("iSBNetworkHealthUtility.Tests")]
