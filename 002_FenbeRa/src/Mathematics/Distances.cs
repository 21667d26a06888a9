// The Bezier code names WPFDistances by its short name.
global using Distances = FenbeRa.Mathematics.WPFDistances;
