/// <summary>
/// Holds two small mutable records. ChannelEntry bundles a channel's event sink with its id, name
/// and active flag, and EnabledFlag wraps one boolean that defaults to true.
/// </summary>
internal struct ChannelEntry
{
    public bool IsActive;
    public IChannelEvents Channel;
    public int Id;
    public string Name;

    private ChannelEntry(bool active)
    {
        IsActive = false;
        Channel = null;
        Id = 0;
        Name = null;
    }
}

internal class EnabledFlag
{
    private bool m_enabled;

    public EnabledFlag() : this(true)
    {
    }

    public EnabledFlag(bool enabled)
    {
        m_enabled = enabled;
    }

    public bool Enabled
    {
        get { return m_enabled; }
        set { m_enabled = value; }
    }
}
