using Microsoft.Win32;


namespace ObmeLia.Configuration;

public class SecurityAgentRegistryLocation
{
    private string _locationName;

    // This is the hive of the registry to be viewed
    private RegistryHive _root;

    // This is for the path off of the root
    private readonly string _key;

    // This is the name of the entry we're looking for, e.g. a given key that exists in this entry
    // or a given value index of a key
    private readonly string _subKey;

    /// <summary>
    /// Root and LocationName stay settable after construction, while Key and SubKey are fixed here.
    /// </summary>
    public SecurityAgentRegistryLocation(string key, string name, string locationName = null)
    {
        // The hive prefix is split off the full key text, so Key holds only the path below the
        // hive.
        var (root, location) = Utilities.RegistryUtilities.SplitHiveFromKey(key);
        Root = root;
        _key = location;
        _subKey = name;
        LocationName = locationName;
    }
    /// <summary>
    /// Optional label for the location; it is null when the constructor gets no name.
    /// </summary>
    public string LocationName
    {
        get
        {
            return _locationName;
        }

        set
        {
            _locationName = value;
        }
    }

    public RegistryHive Root
    {
        get
        {
            return _root;
        }

        set
        {
            _root = value;
        }
    }

    public string Key
    {
        get
        {
            return _key;
        }
    }

    public string SubKey
    {
        get
        {
            return _subKey;
        }
    }
}
