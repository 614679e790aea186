/*
 * Holds a bindable summary of a connection count and a collection of process information, and
 * reports changes to either property through INotifyPropertyChanged.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using EasyFirewall.Helpers;

namespace EasyFirewall.Model;

public class IpConnectionSummary : INotifyPropertyChanged
{

	#region Privates

	private int _totalConnections;

	private ObservableCollection<ProcessInformation> _latestProcessInformation = new();

	#endregion

	#region Properties

	public int TotalConnections
	{
		get => _totalConnections;
		// The setter is internal, so only code in this assembly can change the count, while other
		// code reads it and listens for changes.
		internal set => this.SetProperty(ref _totalConnections, value, PropertyChanged);
	}

	public ObservableCollection<ProcessInformation> LatestProcessInformation
	{
		get => _latestProcessInformation;
		// Replacing the whole collection raises PropertyChanged, while items added to the existing
		// instance are reported by the collection's own CollectionChanged event.
		internal set => this.SetProperty(ref _latestProcessInformation, value, PropertyChanged);
	}

	#endregion

	#region Events

	public event PropertyChangedEventHandler PropertyChanged;

	#endregion

}
