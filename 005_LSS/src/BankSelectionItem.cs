/*
 * Mirrors one bank's on/off state in a bindable list row. Setting IsSelected adds or removes the
 * bank's index in the shared DemoBanksViewModel, then raises change notifications for both
 * IsSelected and its read-only mirror. Name is read from the application host's global bank list
 * by index, not from that view model.
 */
using ReactiveUI;

public sealed class BankSelectionItem : ReactiveObject
{
	private DemoBanksViewModel _banks;
	private bool _isSelected;
	/// <summary>
	/// The parameterless constructor leaves this at -1 and leaves the view model null.
	/// </summary>
	private int _bankIndex = -1;

	public BankSelectionItem()
	{
	}

	public BankSelectionItem(DemoBanksViewModel banks, int bankIndex, bool isSelected)
	{
		_banks = banks;
		_bankIndex = bankIndex;
		_isSelected = isSelected;
	}

	/// <summary>
	/// Banks.
	/// </summary>
	public DemoBanksViewModel Banks
	{
		get
		{
			return _banks;
		}
	}

	/// <summary>
	/// Name.
	/// </summary>
	public string Name
	{
		get
		{
			var banks =
				ApplicationHost.GetInstance().Context.WEBanks.Banks;
			return banks[_bankIndex].Name;
		}
	}

	/// <summary>
	/// Index.
	/// </summary>
	public int BankIndex
	{
		get
		{
			return _bankIndex;
		}
	}

	/// <summary>
	/// True if selected.
	/// </summary>
	public bool IsSelected
	{
		get
		{
			return _isSelected;
		}
		set
		{
			// Setting the current value again returns here, so the index is never added or removed
			// twice and no notification fires.
			if (_isSelected == value) return;
            _isSelected = value;
            if (_isSelected)
                _banks.AddBankIndex(_bankIndex);
            else
                _banks.RemoveBankIndex(_bankIndex);
            
            this.RaisePropertyChanged("IsSelected");
            // IsSelectedReadonly has no setter, so its bindings are only refreshed by this call.
            this.RaisePropertyChanged("IsSelectedReadonly");
        }
	}

	public bool IsSelectedReadonly
	{
		get
		{
			return _isSelected;
		}
	}
}
