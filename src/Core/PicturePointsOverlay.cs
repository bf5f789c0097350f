using System;

namespace WelvaZo.Core
{
	/// <summary>
	/// Picture Points overlay class.
	/// </summary>
	public class PicturePointsOverlay : VectorOverlay
	{

		// public methods

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="aDescription">Layer's description.</param>
		/// <param name="aProj">Projection to use for coordinates.</param>
		public PicturePointsOverlay(String aDescription, Projection aProj) : base("")
		{
			// The base gets an empty filename, so the description and projection set here are what
			// identify and place the layer.
			SetDescription( aDescription );
			SetNativeProjection( aProj );
		}

		/// <summary>
		/// Load the layer - currently does nothing.
		/// </summary>
		/// <returns>True.</returns>
		public override bool Load()
		{
			// Points are added from outside, so there is nothing to read and load always succeeds.
			return true;
		}

		/// <summary>
		/// Unload the layer - currently does nothing.
		/// </summary>
		public override void Unload()
		{
		}
	} 
}
