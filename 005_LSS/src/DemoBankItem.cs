/*
 * Represents one scene bank as a selectable entry whose selection is mirrored into the owning
 * DemoBanksViewModel. Changing IsSelected adds or removes BankIndex there and raises change
 * notices for IsSelected and IsSelectedReadonly, while Name is read live from the application's
 * bank list by index.
 */
using System;
using ReactiveUI;

public sealed class DemoBankItem : ReactiveObject
{
    private DemoBanksViewModel banks;
    private Boolean isSelected;
    private Int32 bankIndex = -1;


    public DemoBankItem()
    {
    }

    public DemoBankItem(DemoBanksViewModel banks, Int32 bankIndex, Boolean isSelected)
    {
        this.banks = banks;
        this.bankIndex = bankIndex;
        // The initial selection is stored without calling AddBankIndex, so the view model is not
        // updated here.
        this.isSelected = isSelected;
    }


    public DemoBanksViewModel Banks
    {
        get { return banks; }
    }

    public String Name
    {
        get
        {
            var sceneBanks = ApplicationController.GetInstance().Context.WEBanks.Banks;
            return sceneBanks[bankIndex].Name;
        }
    }

    public Int32 BankIndex
    {
        get { return bankIndex; }
    }

    public Boolean IsSelected
    {
        get { return isSelected; }
        set
        {
            // Assigning the current value returns early, so no add, remove or notice happens.
            if (isSelected == value)
                return;

            isSelected = value;

            if (isSelected)
                banks.AddBankIndex(bankIndex);
            else
                banks.RemoveBankIndex(bankIndex);

            this.RaisePropertyChanged(nameof(IsSelected));
            this.RaisePropertyChanged(nameof(IsSelectedReadonly));
        }
    }

    public Boolean IsSelectedReadonly
    {
        get { return isSelected; }
    }
}
