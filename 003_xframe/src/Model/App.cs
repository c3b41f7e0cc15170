/*
 * SQLite-mapped app rows keyed by Id, whose Slack part is marked [Ignore] and so is not stored as
 * a column. DtoApp and DtoFairs wrap lists of apps, videos, fairs and news.
 */
using System.Collections.Generic;
using SQLite.Net.Attributes;

namespace xframe.Model
{
	public class App
	{
		[PrimaryKey]
		public int Id { get; set; }
		public int V { get; set; }
		public string SocialNetworks { get; set; }
		[Ignore]
		public Slack Slack { get; set; }
		public string VideoUrl { get; set; }
		public string VideoTitle { get; set; }
	}

	public class Slack
	{
		public string Uri { get; set; }
		public string Channel { get; set; }
		public string Username { get; set; }
	}

	public class DtoApp
	{
		public List<App> App { get; set; }
		public List<VideoInfo> Videos { get; set; }
	}

	public class DtoFairs
	{
		public List<Fair> Fairs { get; set; }
		public List<FairsNews> News { get; set; }
	}
}
