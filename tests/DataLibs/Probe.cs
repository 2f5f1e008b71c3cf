using System; using System.Linq; using Xunit; using Nokia.Photos; using Nokia.MPlatform.MItems;
namespace DataLibs.Tests {
[Collection("DataLibs")] public class Probe { DataLibsFixture f; public Probe(DataLibsFixture x){f=x;}
[Fact] public void P(){ var e = f.Store.Get("Item.Title, Item.ImportDate", "Item.GUID = \"" + f.Images[0] + "\"", ""); var it = (IMItem)e[0];
 Assert.True(false, string.Join(";", it.Properties.Cast<IMProperty>().Select(p => p.Name + "@" + p.Namespace + "=" + p.Value))); } } }
