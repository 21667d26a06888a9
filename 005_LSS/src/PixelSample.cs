using FenbeRa;
using FenbeRa.Performance;

/// <summary>
/// Represents a point with a color
/// </summary>
public struct PixelSample {
	/// <summary>
	/// Position of the sample
	/// </summary>
	public PlanarPoint Position;

	/// <summary>
	/// Color of the vertex
	/// </summary>
	public ColorRGBW Color;

	/// <summary>
	/// Constructs the representation using vertex
	/// </summary>
	/// <param name="v">Given vertex</param>
	public PixelSample(PlanarPoint v) {
		this.Position = v;
		// A sample built from a position alone is transparent until a colour is assigned.
		this.Color = ColorsRGBW.Transparent;
	}

	/// <summary>
	/// Constructs the representation using vertex and color
	/// </summary>
	/// <param name="v">Given vertex</param>
	/// <param name="color">Given color</param>
	public PixelSample(PlanarPoint v, ColorRGBW color) {
		this.Position = v;
		this.Color = color;
	}

	/// <summary>
	/// Converts a frame vertex to its presentation
	/// </summary>
	/// <param name="v">Frame vertex</param>
	public static implicit operator PixelSample(Vertex v) =>
		new PixelSample(new PlanarPoint(v.X, v.Y), new ColorRGBW(v.Red, v.Green, v.Blue, v.Alpha, v.Mode));

	/// <summary>
	/// Makes a clone
	/// </summary>
	/// <returns>Return a copy of itself</returns>
	public PixelSample Duplicate() => new PixelSample(this.Position, this.Color);
}
