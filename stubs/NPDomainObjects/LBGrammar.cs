// Stand-in for the domain objects COM type library (NPDomainObjects): the grammar module's
// constants, the schema type names the program passes to the data store.
namespace NPDomainObjects
{
    public static class LBGrammar
    {
        /// <summary>Schema type of every stored item (the other call sites pass "Item").</summary>
        public const string KLBItem = "Item";
    }
}
