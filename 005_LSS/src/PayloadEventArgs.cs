global using ScenesPointsCollection = StripPath;
using System;

/// <summary>
/// Encapsulates the set of the scene points asynchronously calculated by a scene effect
/// </summary>
public sealed class PayloadEventArgs : EventArgs {
	/// <summary>
	/// <c>ScenesPointsCollection</c> object that holds the calculation results
	/// </summary>
	private ScenesPointsCollection _oPtsCol;

	/// <summary>
	/// Returns points collection that belong to calculation results
	/// </summary>
	/// <returns>Points collection object</returns>
	public ScenesPointsCollection GetPayload() => this._oPtsCol;

	/// <summary>
	/// Sets points collection that belong to calculation results
	/// </summary>
	/// <param name="value">Given points collection object</param>
	public void SetPayload(ScenesPointsCollection value) {
		// The payload can be replaced at any time. GetPayload returns null until this has been
		// called.
		this._oPtsCol = value;
	}
}
