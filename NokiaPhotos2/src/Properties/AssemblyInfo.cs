using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("NokiaPhotos.Tests")]
