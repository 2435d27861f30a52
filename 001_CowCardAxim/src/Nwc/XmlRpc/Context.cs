/*
 * A struct pairing a name with a container object, copied by value.
 */
namespace Nwc.XmlRpc {
        internal struct Context {
            public string Name;
            public object Container;
		}
}
