/*
 * SQLite rows for exhibitors, categories and routes, each keyed by Id, plus link rows and the
 * DtoExhibitors and DtoMap shapes that group them in one answer. Lists marked [Ignore] (contacts,
 * category ids and waypoints) are not table columns. ExhibitorCategory and Waypoint hold these
 * links by id instead.
 */
using System.Collections.Generic;
using SQLite.Net.Attributes;

namespace xframe.Model
{
	public class Exhibitor
	{
		/// <summary>
		/// Both lists start empty, so callers can add to them without checking for null.
		/// </summary>
		public Exhibitor ()
		{
			Contacts = new List<Contact> ();
			CategoryIds = new List<int> ();
		}

		[PrimaryKey]
		public int Id { get; set; }
		public int IdFair { get; set; }
		public string Name { get; set; }
		public int Rating { get; set; }
		public int V { get; set; }
		public int Deleted { get; set; }
		[Ignore]
		public List<Contact> Contacts { get; set; }
		[Ignore]
		public List<int> CategoryIds { get; set; }
	}

	public class Category
	{
		[PrimaryKey]
		public int Id { get; set; }
		public int V { get; set; }
		public int Deleted { get; set; }
		public int ZZZ { get; set; }
	}

	public class ExhibitorCategory
	{
		public int ExhibitorId { get; set; }
		public int CategoryId { get; set; }
	}

	public class Route
	{
		/// <summary>
		/// Waypoints starts empty, so callers can add to it without checking for null.
		/// </summary>
		public Route ()
		{
			Waypoints = new List<Waypoint> ();
		}

		[PrimaryKey]
		public int Id { get; set; }
		public int IdFair { get; set; }
		public int V { get; set; }
		public int Deleted { get; set; }
		[Ignore]
		public List<Waypoint> Waypoints { get; set; }
	}

	public class Waypoint
	{
		public int IdRoute { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public int Type { get; set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}

	public class DtoExhibitors
	{
		public List<Category> Categories { get; set; }
		public List<Exhibitor> Exhibitors { get; set; }
		public DtoMap Map { get; set; }
	}

	public class DtoMap
	{
		public List<Route> Routen { get; set; }
		public double AnnotationCenterLatitude { get; set; }
		public double AnnotationCenterLongitude { get; set; }
	}
}
