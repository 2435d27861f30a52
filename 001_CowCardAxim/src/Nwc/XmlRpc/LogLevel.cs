/*
 * Three severity levels: Information 0, Warning 1, Error 2.
 */
namespace Nwc.XmlRpc {
	public enum LogLevel {Information, Warning, Error};

}
