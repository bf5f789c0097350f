using System.Data.Common;

namespace WelvaZo.Core
{
	/// <summary>
	/// Overlay class for displaying GPS data.
	/// </summary>
	public class GPSOverlay : VectorOverlay
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="aDescription">Overlay description.</param>
		/// <param name="aProj">Projection/datum of the coordinates for the GPS positions.</param>
		/// <remarks><para>You still need to call AddPoint to add the GPS locations to the layer.</para></remarks>
		public GPSOverlay(string aDescription, Projection aProj) : base("")
		{
			// The base constructor gets an empty filename, so the description and projection set
			// here are what identify this layer and place its points.
			SetDescription(aDescription);
			SetNativeProjection(aProj);
		}

		/// <summary>
		/// Load the layer - does nothing as the data is provided through other means.
		/// </summary>
		/// <returns>True.</returns>
		public override bool Load()
		{
			// There is no file to read; returning true lets the layer count as loaded while points
			// are added separately.
			return true;
		}

		/// <summary>
		/// Unload the layer - does nothing as the data is provided through other means.
		/// </summary>
		public override void Unload()
		{
		}

		/// <summary>
		/// Is this a GPS layer?
		/// </summary>
		public override bool IsGpsLayer()
		{
			return true;
		}
	} 
}
