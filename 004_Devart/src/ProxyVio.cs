using Devart.Common;

#pragma warning disable 1591

/// <summary>
/// Virtual IO that can connect through a proxy.
/// </summary>
internal abstract class ProxyVio : BufferedVio
{
	private ProxyOptions proxyOptions;

	/// <summary>
	/// Abstract method to realize in subclass.
	/// </summary>
	protected abstract void OpenStream(bool useProxy);

	protected sealed override void Connect()
	{
		// The proxy is used exactly when options are set. Assign them before Open; null restores a
		// direct connection.
		OpenStream(proxyOptions != null);
	}

	/// <summary>
	/// Gets proxy options.
	/// </summary>
	public ProxyOptions GetProxyOptions()
	{
		return proxyOptions;
	}

	/// <summary>
	/// Sets proxy options.
	/// </summary>
	public void SetProxyOptions(ProxyOptions value)
	{
		proxyOptions = value;
	}
}
