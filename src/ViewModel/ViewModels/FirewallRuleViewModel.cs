/*
 * Wraps a Windows firewall rule from the WindowsFirewallHelper library as a bindable view model.
 * Each property keeps its own backing field and raises change notifications through SetProperty,
 * so edits stay local to this instance until SaveChanges passes it to FirewallRuleHelper, or
 * AddAsNew builds a fresh rule and registers it with FirewallManager. Ports are held in two forms,
 * numeric and text: each setter keeps one form and drops the other, and the getter of the dropped
 * form rebuilds it on first read. Identity comes from two sources. One is a UniqueId hashed once
 * from the rule's values at construction. The other is a set of per-property hash codes, built
 * from a chosen set of flags, which Equals and GetHashCode compare.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.IO;
using AbCommons.ViewModels;
using EasyFirewall.Helpers;
using EasyFirewall.Interfaces;
using EasyFirewall.Model.Enums;
using AbLog.Commons.Interfaces;
using WindowsFirewallHelper;
using WindowsFirewallHelper.InternalHelpers;

namespace EasyFirewall.ViewModel.ViewModels
{
    /// <summary>
    /// The view model for a <see cref="IFirewallRule"/>.
    /// </summary>
    public sealed class FirewallRuleViewModel : BaseViewModel,
                                                IFirewallRuleEx,
                                                IFirewallRule,
                                                IEquatable<IFirewallRule>,
                                                ISelectable,
                                                ICloneable,
                                                IObjectIdentity<FirewallRuleProperty>
    {
        /// <summary>
        /// Only passed on to FirewallRuleHelper.SaveModifiedRule by SaveChanges; nothing else in
        /// this class logs.
        /// </summary>
        private readonly IAbLog                   _log;
        /// <summary>
        /// The rule this view model was built from. Only the IFirewallRule constructor sets it; the
        /// uniqueId constructor assigns null! and the log-only constructor leaves it at its
        /// default.
        /// </summary>
        private readonly IFirewallRule            _firewallRuleHelperRule;
              /// <summary>
              /// The initializer runs before every constructor body, so each instance is stamped
              /// with the local time it was created; only internal code can change the stamp
              /// afterwards.
              /// </summary>
              private          DateTime                  _dateCaptured      = DateTime.Now;
              private          bool                      _isDefaultRule;
              private          bool                      _isRecent;
              private          bool                      _changedFromBlockToAllow;
              private          bool                      _isSelected;
              private          FirewallAction            _action;
              private          string                    _applicationName;
              /// <summary>
              /// Cache for ApplicationFriendlyName; while it is null or empty, the next read
              /// computes it again from the application path.
              /// </summary>
              private          string?                    _applicationFriendlyName;
              private          FirewallDirection         _direction;
        private readonly string                    _friendlyName;
              private          bool                      _isEnabled;
              private          IAddress[]                _localAddresses;
              /// <summary>
              /// The numeric and text port fields are two caches of one value. A setter stores one
              /// form and nulls the other, and the getter of the nulled form rebuilds it from the
              /// stored one on demand.
              /// </summary>
              private          ushort[]                  _localPorts;
              private          string[]                  _localPortsAsStrings;
              /// <summary>
              /// Null until it is set or derived; LocalPortType reports default(FirewallPortType)
              /// for as long as it stays null.
              /// </summary>
              private          FirewallPortType?         _localPortType;
              private          string                    _name;
              private          FirewallProfiles          _profiles;
              private          FirewallProtocol          _protocol;
              private          IAddress[]                _remoteAddresses;
              private          ushort[]                  _remotePorts;
              private          string[]                  _remotePortsAsStrings;
              private          FirewallScope             _scope;
              private          string                    _serviceName;
        /// <summary>
        /// Holds the editability check, which runs at most once, on the first read of IsEditable
        /// rather than when the constructor runs.
        /// </summary>
        private readonly Lazy<bool>                _isEditable;

        /// <summary>
        /// Null for instances made by the log-only and uniqueId constructors.
        /// </summary>
        internal IFirewallRule FirewallRuleHelperRule => _firewallRuleHelperRule;

        /// <inheritdoc />
        public DateTime DateCaptured
        {
            get => _dateCaptured;
            internal set => SetProperty( ref _dateCaptured, value );
        }
      
        /// <summary>
        /// Whether this firewall rule is a default rule and shouldn't be manipulated.
        /// </summary>
        public bool IsDefaultRule
        {
            get => _isDefaultRule;
            // Internal setters: only code in this assembly can mark a rule as default, recent or
            // changed from block to allow.
            internal set => SetProperty( ref _isDefaultRule, value );
        }
      
        /// <summary>
        /// <see langword="true"/> if this rule is recent.
        /// </summary>
        public bool IsRecent
        {
            get => _isRecent;
            internal set => SetProperty( ref _isRecent, value );
        }
      
        /// <summary>
        /// <see langword="true"/> if this rule has been changed from BLOCK to ALLOW.
        /// </summary>
        public bool ChangedFromBlockToAllow
        {
            get => _changedFromBlockToAllow;
            internal set => SetProperty( ref _changedFromBlockToAllow, value );
        }
      

        /// <summary>
        /// <see langword="true"/> if this rule is selected.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty( ref _isSelected, value );
        }
      
        /// <inheritdoc />
        [EnumDataType( typeof( FirewallAction ) )]
        public FirewallAction Action
        {
            get => _action;
            set => SetProperty( ref _action, value );
        }

        /// <inheritdoc />
        public string ApplicationName
        {
            get => _applicationName;
            set
            {
                // The reset depends on the result of SetProperty. Assigning the same path again
                // keeps the cached friendly name, while a real change drops it and raises
                // ApplicationFriendlyName so that bindings read it again.
                if ( SetProperty( ref _applicationName, value ) )
                {
                    _applicationFriendlyName = null;
                    InvokePropertyChanged( nameof( ApplicationFriendlyName ) );
                }
            }
        }

        /// <summary>
        /// The application's friendly name for <see cref="ApplicationName"/>.
        /// </summary>
        public string? ApplicationFriendlyName
        {
            get
            {
                // Computed only when nothing is cached and a path is set; with an empty
                // ApplicationName the getter returns whatever is cached.
                if ( string.IsNullOrEmpty( _applicationFriendlyName ) && !string.IsNullOrEmpty( _applicationName ) )
                {
                    // Environment variables such as %ProgramFiles% are expanded first, so the file
                    // lookup below sees a real path.
                    string expandedPath = Environment.ExpandEnvironmentVariables( _applicationName );

                    // The bare file name is the fallback. For C:\Tools\app.exe it is app.exe, and
                    // it stands even when no such file exists.
                    _applicationFriendlyName = Path.GetFileName( expandedPath );

                    if ( File.Exists( expandedPath ) )
                    {
                        // When the file exists, a non-blank FileDescription from its version
                        // resource replaces the file name; a blank or missing description keeps
                        // app.exe.
                        string? fileDescription = FileVersionInfo.GetVersionInfo( expandedPath )?.FileDescription;

                        _applicationFriendlyName = string.IsNullOrWhiteSpace( fileDescription )
                                                       ? _applicationFriendlyName
                                                       : fileDescription;
                    }
                }

                return _applicationFriendlyName;
            }
        }

        /// <inheritdoc />
        [EnumDataType( typeof( FirewallDirection ) )]
        public FirewallDirection Direction
        {
            get => _direction;
            set => SetProperty( ref _direction, value );
        }

        /// <inheritdoc />
        public string FriendlyName => _friendlyName;

        /// <inheritdoc />
        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty( ref _isEnabled, value );
        }

        /// <inheritdoc />
        bool IFirewallRule.IsEnable
        {
            // Maps the interface's IsEnable onto IsEnabled, so callers through either name share
            // one field and one change notification.
            get => IsEnabled;
            set => IsEnabled = value;
        }

        /// <inheritdoc />
        public IAddress[] LocalAddresses
        {
            get => _localAddresses;
            set => SetProperty( ref _localAddresses, value );
        }

        /// <inheritdoc />
        public ushort[] LocalPorts
        {
            get
            {
                // Parses the numeric form from the text form only when no numeric array is held;
                // once parsed, it is reused until either setter runs.
                if ( _localPorts == null && _localPortsAsStrings is { Length: > 0 } )
                    _localPorts = FirewallRuleHelper.GetPortsFromStrings( _localPortsAsStrings );

                return _localPorts;
            }
            set
            {
                // A real change drops the text form and notifies LocalPortsAsStrings so it is
                // rebuilt from these numbers. A cached LocalPortType is left as it is.
                if ( SetProperty( ref _localPorts, value ) )
                {
                    _localPortsAsStrings = null;
                    InvokePropertyChanged( nameof( LocalPortsAsStrings ) );
                }
            }
        }

        /// <inheritdoc />
        public string[] LocalPortsAsStrings
        {
            get
            {
                // With neither the numeric nor the string form set, the result stays null.
                if ( _localPortsAsStrings == null && LocalPorts?.Length > 0 )
                    _localPortsAsStrings = PortHelper.PortsToString( LocalPorts ).Split( ',' );

                return _localPortsAsStrings;
            }
            set
            {
                // Setting the text form drops the numeric one and notifies both LocalPorts and
                // LocalPortType, though the cached _localPortType itself is not cleared here.
                if ( SetProperty( ref _localPortsAsStrings, value ) )
                {
                    _localPorts = null;
                    InvokePropertyChanged( nameof( LocalPorts ) );
                    InvokePropertyChanged( nameof( LocalPortType ) );
                }
            }
        }

        /// <inheritdoc />
        public FirewallPortType LocalPortType
        {
            get
            {
                // The type is derived only when the text field is filled. With only numeric ports
                // held and no type cached, the getter returns default until LocalPortsAsStrings
                // has been read or set.
                if ( _localPortType == null && _localPortsAsStrings is { Length: > 0 } )
                    _localPortType = FirewallRuleHelper.GetLocalPortTypeFromPorts( LocalPorts, LocalPortsAsStrings );

                return _localPortType ?? default;
            }
            // Stores the value without raising PropertyChanged, unlike the other setters.
            set => _localPortType = value;
        }

        /// <inheritdoc />
        [Required]
        public string Name
        {
            get => _name;
            set => SetProperty( ref _name, value );
        }

        /// <inheritdoc />
        public FirewallProfiles Profiles
        {
            get => _profiles;
            set => SetProperty( ref _profiles, value );
        }

        /// <inheritdoc />
        public FirewallProtocol Protocol
        {
            get => _protocol;
            set => SetProperty( ref _protocol, value );
        }

        /// <inheritdoc />
        public IAddress[] RemoteAddresses
        {
            get => _remoteAddresses;
            set => SetProperty( ref _remoteAddresses, value );
        }

        /// <inheritdoc />
        public ushort[] RemotePorts
        {
            get
            {
                // Mirrors LocalPorts: when only the text form is held, the numeric remote ports
                // are parsed from it on first read.
                if ( _remotePorts == null && _remotePortsAsStrings is { Length: > 0 } )
                    _remotePorts = FirewallRuleHelper.GetPortsFromStrings( _remotePortsAsStrings );

                return _remotePorts;
            }
            set
            {
                // A real change drops the remote text form so it is rebuilt from these numbers;
                // remote ports have no port type to notify.
                if ( SetProperty( ref _remotePorts, value ) )
                {
                    _remotePortsAsStrings = null;
                    InvokePropertyChanged( nameof( RemotePortsAsStrings ) );
                }
            }
        }

        /// <inheritdoc />
        public string[] RemotePortsAsStrings
        {
            get
            {
                // Same rule as the local form: with neither remote form set, the result stays null.
                if ( _remotePortsAsStrings == null && RemotePorts?.Length > 0 )
                    _remotePortsAsStrings = PortHelper.PortsToString( RemotePorts ).Split( ',' );

                return _remotePortsAsStrings;
            }
            set
            {
                // Drops the numeric remote ports and notifies RemotePorts, so they are parsed from
                // this text on the next read.
                if ( SetProperty( ref _remotePortsAsStrings, value ) )
                {
                    _remotePorts = null;
                    InvokePropertyChanged( nameof( RemotePorts ) );
                }
            }
        }

        /// <inheritdoc />
        public FirewallScope Scope
        {
            get => _scope;
            set => SetProperty( ref _scope, value );
        }

        /// <inheritdoc />
        public string ServiceName
        {
            get => _serviceName;
            set => SetProperty( ref _serviceName, value );
        }

        /// <summary>
        /// Content to be used when searching for firewall rules in the firewall rules view.
        /// </summary>
        public string SearchableContent => ApplicationFriendlyName + ApplicationName + FriendlyName + Name;

        /// <inheritdoc />
        public string UniqueId { get; } = string.Empty;

        /// <inheritdoc />
        public bool IsEditable => _isEditable.Value;

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="log">The logging instance to use.</param>
        public FirewallRuleViewModel( IAbLog log )
        {
            // With no rule behind it, this instance always reports itself as editable; UniqueId
            // stays empty and FriendlyName stays null.
            _isEditable = new Lazy<bool>( () => true );
            _log = log;
        }

        /// <summary>
        /// Creates a new instance from the given arguments.
        /// </summary>
        /// <param name="friendlyName">The friendly name for the rule.</param>
        /// <param name="profiles">The firewall profiles this rule applies to.</param>
        /// <param name="uniqueId">The unique ID for this rule.</param>
        /// <param name="log">The logging instance to use.</param>
        public FirewallRuleViewModel( string           friendlyName,
                                      FirewallProfiles profiles,
                                      string           uniqueId,
                                      IAbLog           log )
        {
            // The ID is taken as given; unlike the rule constructor, nothing is hashed here.
            UniqueId       = uniqueId;
            _friendlyName  = friendlyName;
            _profiles      = profiles;
            _firewallRuleHelperRule = null!;
            // Runs on the first read of IsEditable, so FirewallRuleHelper checks the property
            // values as they are at that moment, including any set after construction.
            _isEditable    = new Lazy<bool>( () => FirewallRuleHelper.UsesOnlySupportedConditions( this ) );
            _log = log;
        }

        /// <summary>
        /// Creates a new instance off the given arguments.
        /// </summary>
        /// <param name="rule">The firewall rule to apply this view model to.</param>
        /// <param name="log">The logging instance to use.</param>
        public FirewallRuleViewModel( IFirewallRule rule, IAbLog log )
        {
            _firewallRuleHelperRule = rule;
            _log = log;

            // FriendlyName has no setter, so it and the profiles are written straight to their
            // fields.
            _friendlyName        = rule.FriendlyName;
            _profiles            = rule.Profiles;

            // Going through the setters applies the same notifications and cache resets as an edit
            // from the UI. LocalPorts is assigned before LocalPortType, and the LocalPorts setter
            // nulls the text form, so that form is later rebuilt from these numbers.
            Name                 = rule.Name;
            Action               = rule.Action;
            ApplicationName      = rule.ApplicationName;
            Direction            = rule.Direction;
            IsEnabled            = rule.IsEnable;
            LocalAddresses       = rule.LocalAddresses;
            LocalPorts           = rule.LocalPorts;
            LocalPortType        = rule.LocalPortType;
            Protocol             = rule.Protocol;
            RemoteAddresses      = rule.RemoteAddresses;
            RemotePorts          = rule.RemotePorts;
            Scope                = rule.Scope;
            ServiceName          = rule.ServiceName;

            // Created after all the copies above; the check itself still waits until IsEditable is
            // first read.
            _isEditable = new Lazy<bool>( () => FirewallRuleHelper.UsesOnlySupportedConditions( this ) );

            // Addresses and ports enter by their text form, so the same rule read again gets the
            // same ID; null counts as empty.
            UniqueId = HashHelper.GetXXHash( _friendlyName + Name
                                           + Action
                                           + ApplicationName
                                           + Direction
                                           + Protocol
                                           + Scope
                                           + ServiceName
                                           + rule.Profiles.GetHashCode()
                                           + AddressHelper.AddressesToString( rule.LocalAddresses ?? Array.Empty<IAddress>() )
                                           + PortHelper.PortsToString( rule.LocalPorts ?? Array.Empty<ushort>() )
                                           + AddressHelper.AddressesToString( rule.RemoteAddresses ?? Array.Empty<IAddress>() )
                                           + PortHelper.PortsToString( rule.RemotePorts ?? Array.Empty<ushort>() ) ).ToString();
        }

        /// <summary>
        /// Any object that is not a FirewallRuleViewModel, including a plain IFirewallRule, becomes
        /// null here and compares false; other rule types reach value equality only through the
        /// typed overload.
        /// </summary>
        public override bool Equals( object? obj )
        {
            return Equals( obj as FirewallRuleViewModel );
        }
      
        /// <inheritdoc />
        public bool Equals( IFirewallRule? other )
        {
            // A null argument is never equal; the same reference is equal without hashing
            // anything.
            if ( other == null )
                return false;

            if ( ReferenceEquals( this, other ) )
                return true;

            // Equality is decided by comparing the combined hash of fifteen properties on each
            // side. UniqueId and DateCaptured are not among them, so two instances with different
            // IDs or capture times can still be equal.
            int hash1 = GetPropertyHashCode( this,
                                               FirewallRuleProperty.Action
                                             | FirewallRuleProperty.ApplicationName
                                             | FirewallRuleProperty.Direction
                                             | FirewallRuleProperty.FriendlyName
                                             | FirewallRuleProperty.IsEnabled
                                             | FirewallRuleProperty.LocalAddresses
                                             | FirewallRuleProperty.LocalPorts
                                             | FirewallRuleProperty.LocalPortType
                                             | FirewallRuleProperty.Name
                                             | FirewallRuleProperty.Profiles
                                             | FirewallRuleProperty.Protocol
                                             | FirewallRuleProperty.RemoteAddresses
                                             | FirewallRuleProperty.RemotePorts
                                             | FirewallRuleProperty.Scope
                                             | FirewallRuleProperty.ServiceName );

            // The same flags applied to other, read through the IFirewallRule interface, so a
            // library rule can be compared with this view model.
            int hash2 = GetPropertyHashCode( other,
                                               FirewallRuleProperty.Action
                                             | FirewallRuleProperty.ApplicationName
                                             | FirewallRuleProperty.Direction
                                             | FirewallRuleProperty.FriendlyName
                                             | FirewallRuleProperty.IsEnabled
                                             | FirewallRuleProperty.LocalAddresses
                                             | FirewallRuleProperty.LocalPorts
                                             | FirewallRuleProperty.LocalPortType
                                             | FirewallRuleProperty.Name
                                             | FirewallRuleProperty.Profiles
                                             | FirewallRuleProperty.Protocol
                                             | FirewallRuleProperty.RemoteAddresses
                                             | FirewallRuleProperty.RemotePorts
                                             | FirewallRuleProperty.Scope
                                             | FirewallRuleProperty.ServiceName );

            // Rules with matching values always give the same hash and compare equal; different
            // values compare unequal unless their hashes coincide.
            return hash1 == hash2;
        }

        /// <summary>
        /// Adds this view model as a new firewall rule.
        /// </summary>
        /// <param name="specifiesPorts">
        /// Whether ports are specified or not. This is needed to ensure the firewall rule will be added
        /// successfully. That is, if ports are specified, the <see cref="IFirewallRule.LocalPortType"/>
        /// and <see cref="IFirewallRule.RemotePorts"/> properties will be set accordingly. If ports are
        /// not specified, the new rule will be created for all ports.
        /// </param>
        public void AddAsNew( bool specifiesPorts )
        {
            // The new rule starts with profiles, name, action, application path and protocol; the
            // remaining settings are copied onto it below.
            IFirewallRule newRule = FirewallManager.Instance.CreateApplicationRule( Profiles,
                                                                                    Name,
                                                                                    Action,
                                                                                    ApplicationName,
                                                                                    Protocol );

            newRule.Direction       = Direction;
            // A null address list leaves the value the freshly created rule already holds, instead
            // of writing null.
            newRule.LocalAddresses  = LocalAddresses  ?? newRule.LocalAddresses;
            newRule.RemoteAddresses = RemoteAddresses ?? newRule.RemoteAddresses;
            newRule.Scope           = Scope;
            newRule.ServiceName     = ServiceName;

            // When this is false, no port property is touched and the created rule keeps its own
            // port values.
            if ( specifiesPorts )
            {
                newRule.LocalPorts = LocalPorts ?? newRule.LocalPorts;
                
                // For Specific and All, no type is written, and the new rule keeps the type it has
                // after LocalPorts is assigned; every other type is written explicitly.
                if ( LocalPortType != FirewallPortType.Specific && LocalPortType != FirewallPortType.All )
                {
                    // This has to come after the settings of LocalPorts or there will be a mismatch between
                    // LocalPortType and LocalPorts, resulting in the firewall rule not being the one we want
                    // or not being added at all
                    newRule.LocalPortType = LocalPortType;
                }

                // As with local ports, a null array keeps the new rule's value.
                newRule.RemotePorts = RemotePorts ?? newRule.RemotePorts;
            }

            // Adding the rule to FirewallManager.Instance.Rules is the last step. Later edits to
            // this view model do not reach newRule, and _firewallRuleHelperRule is not updated to
            // point at it.
            FirewallManager.Instance.Rules.Add( newRule );
        }

        /// <summary>
        /// Saves any changes done against this instance, but not yet committed to the actual firewall
        /// rule instance on the OS
        /// </summary>
        public void SaveChanges()
        {
            // Passes this whole instance and the log; which of its values get written is decided
            // inside FirewallRuleHelper.
            FirewallRuleHelper.SaveModifiedRule( this, _log );
        }

        /// <inheritdoc />
        public object Clone()
        {
            // A shallow copy: the arrays and the _isEditable Lazy are shared with the original.
            // Because that Lazy's delegate captured the original instance, the clone's IsEditable
            // is the value computed for the original.
            return MemberwiseClone();
        }

        /// <summary>
        /// Uses the same ten flags as the default of the private overload.
        /// </summary>
        public override int GetHashCode()
        {
            // Covers part of what Equals compares (it leaves out addresses, remote ports, scope
            // and service name), so rules that are equal hash alike.
            return GetPropertyHashCode( this,
                                          FirewallRuleProperty.Action
                                        | FirewallRuleProperty.ApplicationName
                                        | FirewallRuleProperty.Direction
                                        | FirewallRuleProperty.FriendlyName
                                        | FirewallRuleProperty.IsEnabled
                                        | FirewallRuleProperty.LocalPorts
                                        | FirewallRuleProperty.LocalPortType
                                        | FirewallRuleProperty.Name
                                        | FirewallRuleProperty.Profiles
                                        | FirewallRuleProperty.Protocol );
        }

        /// <inheritdoc />
        public int GetPropertyHashCode( FirewallRuleProperty propertiesToHash )
        {
            // Lets callers choose which properties to hash, always for this instance.
            return GetPropertyHashCode( this, propertiesToHash );
        }

        /// <summary>
        /// Folds in only the properties whose flag is set in propertiesToHash, so the flag set
        /// alone decides which differences change the result.
        /// </summary>
        private int GetPropertyHashCode( IFirewallRule     rule,
                                         FirewallRuleProperty propertiesToHash = FirewallRuleProperty.Action
                                                                               | FirewallRuleProperty.ApplicationName
                                                                               | FirewallRuleProperty.Direction
                                                                               | FirewallRuleProperty.FriendlyName
                                                                               | FirewallRuleProperty.IsEnabled
                                                                               | FirewallRuleProperty.LocalPorts
                                                                               | FirewallRuleProperty.LocalPortType
                                                                               | FirewallRuleProperty.Name
                                                                               | FirewallRuleProperty.Profiles
                                                                               | FirewallRuleProperty.Protocol )
        {
            // Fixed seed, so the same values and flags always yield the same number.
            int hashCode = -1221443398;

            // Each selected property is folded in as hashCode * -1521134295 plus its own hash. The
            // order is that of the calls below, not the bit order of the flags. For example, with
            // only Action set, the result is -1221443398 * -1521134295 +
            // rule.Action.GetHashCode().
            void AddDistinctProperty( FirewallRuleProperty property, Func<int> propertyHashCalc )
            {
                if ( propertiesToHash.HasFlag( property ) )
                    hashCode = hashCode * -1521134295 + propertyHashCalc();
            }

            // Reads this instance's UniqueId, whatever rule is passed in.
            AddDistinctProperty( FirewallRuleProperty.UniqueId, () => EqualityComparer<string>.Default.GetHashCode( UniqueId ) );
            AddDistinctProperty( FirewallRuleProperty.Action, () => rule.Action.GetHashCode() );
            AddDistinctProperty( FirewallRuleProperty.Direction, () => rule.Direction.GetHashCode() );
            // Addresses and ports are hashed through their text forms with null taken as empty, so
            // a null array and an empty one hash alike.
            AddDistinctProperty( FirewallRuleProperty.LocalAddresses, () => EqualityComparer<string>.Default.GetHashCode( AddressHelper.AddressesToString( rule.LocalAddresses ?? Array.Empty<IAddress>() ) ) );
            AddDistinctProperty( FirewallRuleProperty.LocalPorts, () => EqualityComparer<string>.Default.GetHashCode( PortHelper.PortsToString( rule.LocalPorts ?? Array.Empty<ushort>() ) ) );
            AddDistinctProperty( FirewallRuleProperty.Profiles, () => rule.Profiles.GetHashCode() );
            // A null protocol hashes the same as FirewallProtocol.Any.
            AddDistinctProperty( FirewallRuleProperty.Protocol, () => ( rule.Protocol ?? FirewallProtocol.Any ).GetHashCode() );
            AddDistinctProperty( FirewallRuleProperty.RemoteAddresses, () => EqualityComparer<string>.Default.GetHashCode( AddressHelper.AddressesToString( rule.RemoteAddresses ?? Array.Empty<IAddress>() ) ) );
            AddDistinctProperty( FirewallRuleProperty.RemotePorts, () => EqualityComparer<string>.Default.GetHashCode( PortHelper.PortsToString( rule.RemotePorts ?? Array.Empty<ushort>() ) ) );
            // EqualityComparer<string>.Default gives 0 for a null string, so a null name, path or
            // service name still hashes without throwing.
            AddDistinctProperty( FirewallRuleProperty.ApplicationName, () => EqualityComparer<string>.Default.GetHashCode( rule.ApplicationName ) );
            AddDistinctProperty( FirewallRuleProperty.FriendlyName, () => EqualityComparer<string>.Default.GetHashCode( rule.FriendlyName ) );
            AddDistinctProperty( FirewallRuleProperty.Name, () => EqualityComparer<string>.Default.GetHashCode( rule.Name ) );
            AddDistinctProperty( FirewallRuleProperty.ServiceName, () => EqualityComparer<string>.Default.GetHashCode( rule.ServiceName ) );
            AddDistinctProperty( FirewallRuleProperty.Scope, () => rule.Scope.GetHashCode() );

            // The properties are hashed one by one and never compared directly; both Equals and
            // GetHashCode rely only on this number.
            return hashCode;
        }
    }
}
