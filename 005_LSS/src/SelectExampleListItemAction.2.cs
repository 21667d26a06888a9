using System.Runtime.CompilerServices;

/// <summary>
/// Экшен выбирает строку в списке примеров.
/// </summary>
public sealed class SelectExampleListItemAction : IEditCommand
{
    #region Для запоминания

    /// <summary>
    /// -1 means nothing is selected; otherwise it is an index into ExampleList.
    /// </summary>
    int nSelIdx = -1; // Выбранная строка
    int nOrigIdx = -1; // Ранее выбранная строка


    #endregion

    #region Конструкторы

    /// <summary>
    /// Конструктор.
    /// </summary>
    public SelectExampleListItemAction()
	{
	}

	/// <summary>
	/// Конструктор.
	/// </summary>
	public SelectExampleListItemAction(int aNewIndex)
	{
        nSelIdx = aNewIndex;
	}

	#endregion

	#region Свойства

	/// <summary>
	/// Имя типа экшена.
	/// </summary>
	override public string TypeName => "SelectExampleListItem";

	/// <summary>
	/// Тип экшена.
	/// </summary>
	public override ActionKind ActionType => ActionKind.Select;

	#endregion

	#region Методы

	/// <summary>
	/// Генерирует описание экшена.
	/// </summary>
	/// <param name="aWorkspaceEditor">WorkspaceEditor, который относится к этому действию.</param>
	/// <returns>Описание экшена.</returns>
	public override string GenerateDescription(ActionContext aWorkspaceEditor)
	{
        // -1 stands for no selection.
        if (nSelIdx == -1)
            return $"Unselect example list item";

        // nSelIdx must be a valid index into ExampleList here; this line indexes the list
        // directly.
        ExampleWorkspaceItem _ = nSelIdx == -1 ? null : aWorkspaceEditor.WEExamples.ExampleList[nSelIdx];
        return $"Select example list item {_.ExampleText}";
	}

	/// <summary>
	/// Очищает экшен.
	/// </summary>
	public override void Clear()
	{
		nSelIdx = -1;
        nOrigIdx = -1;
    }

	/// <summary>
	/// Копирует экшен.
	/// </summary>
	public override void Copy(IEditCommand aSrcAction)
	{
		Clear();

		SelectExampleListItemAction src = (SelectExampleListItemAction)aSrcAction;
        nSelIdx = src.nSelIdx;
        nOrigIdx = src.nOrigIdx;
    }

	/// <summary>
	/// Создает клон этого экшена.
	/// </summary>
	public override IEditCommand Clone()
	{
		SelectExampleListItemAction clon = new SelectExampleListItemAction();
		clon.Copy(this);
		return clon;
	}

	/// <summary>
	/// Выполняет экшен.
	/// </summary>
	/// <param name="aWorkspaceEditor">WorkspaceEditor, который относится к этому действию.</param>
	public override void Execute(ActionContext aWorkspaceEditor)
	{
		// Only the index is set; whatever else the editor does when the selection changes happens
		// behind this property.
		aWorkspaceEditor.SelExampleListItemIndex = nSelIdx;
	}

	/// <summary>
	/// Выполняет обратный экшена.
	/// </summary>
	/// <param name="aWorkspaceEditor">WorkspaceEditor, который относится к этому действию.</param>
	public override void InvExecute(ActionContext aWorkspaceEditor)
	{
		// Undo restores whatever RememberOrigValue saved, which can be -1.
		aWorkspaceEditor.SelExampleListItemIndex = nOrigIdx;
	}

	/// <summary>
	/// Сравнивает 2 экшена по содержимому.
	/// </summary>
	/// <param name="aOtherAction">Второй экшен.</param>
	public override bool CompareProperty(IEditCommand aOtherAction)
	{
		// Any two selection actions compare equal, whatever their indexes.
		return aOtherAction.TypeName == TypeName;
	}

	/// <summary>
	/// Запоминает оригинальное значение.
	/// </summary>
	/// <param name="aWorkspaceEditor">WorkspaceEditor, который относится к этому действию.</param>
	public override void RememberOrigValue(ActionContext aWorkspaceEditor)
	{
		// Must run before Execute changes the selection, or undo would restore the new index.
		nOrigIdx = aWorkspaceEditor.SelExampleListItemIndex;
	}

	/// <summary>
	/// Копирует оригинальное значение.
	/// </summary>
	/// <param name="aSrcAction">Экшен, который нужно скопировать.</param>
	public override bool CopyOrigValue(IEditCommand aSrcAction)
	{
		SelectExampleListItemAction src = (SelectExampleListItemAction)aSrcAction;

		nOrigIdx = src.nOrigIdx;
		return true;
	}

	#endregion
}
