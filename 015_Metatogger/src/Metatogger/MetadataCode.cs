/*
 * Builds album listings from flat rows. Each AlbumCollection.AddAlbum call supplies one track
 * together with its album's details, creating the Album the first time its id appears and only
 * adding the track after that. Each Album keeps its tracks sorted by number and refuses a second
 * track with the same number.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace MetatOGGer {
	public struct Track : IComparable<Track> {
		public Byte TrackNumber;
		public String Title;
		public DateTime Duration;

		public Track(Byte track, String name, Int32 milliseconds) {
			TrackNumber = track;
			Title = name;
			// Duration is a DateTime counted from tick zero, so 90000 milliseconds reads as
			// 00:01:30 on the first day of year 1.
			Duration = new DateTime(0);
			Duration = Duration.AddMilliseconds(milliseconds);
		} public int CompareTo(Track other) {
			return TrackNumber.CompareTo(other.TrackNumber);
		}
	}

	public class Album {
		private Int32 id;
		public Int32 Id { get { return id; } }
		private String artist;
		public String Artist { get { return artist; } }
		private String name;
		public String Name { get { return name; } }
		private Int16? year;
		public Int16? Year { get { return year; } }

		private List<Track> tracks = new List<Track>();

		public Album(Int32 id, String name, String artist, Int16? year) {
			this.id = id;
			this.name = name;
			this.artist = artist;
			this.year = year;
		}

		public Boolean AddTrack(Byte track, String name, Int32 length) {
			foreach (Track t in tracks) {
				if (t.TrackNumber == track) return false;
			}
			tracks.Add(new Track(track, name, length));
			// Sorting after each add keeps Tracks in track-number order, through Track.CompareTo.
			tracks.Sort();
			return true;
		}

		public Track[] Tracks {
			get { return tracks.ToArray(); }
		}
	}

	public class AlbumCollection {
		private List<Album> albums = new List<Album>();

		public AlbumCollection() {
		}

		/// <summary>
		/// This is a linear search that returns null when no album has the id.
		/// </summary>
		public Album this[Int32 id] {
			get {
				foreach (Album a in albums) {
					if (a.Id == id) return a;
				}
				return null;
			}
		}

		public Album[] Albums {
			get { return albums.ToArray(); }
		}
		public Boolean AddAlbum(Int32 id, String name, String artist, Int16? year, String title, Int32 length, Byte track) {
			// Later rows for a known id ignore name, artist and year, and the return value reports
			// only whether the track was new.
			Album album = this[id];
			if (album == null) {
				album = new Album(id, name, artist, year);
				album.AddTrack(track, title, length);
				albums.Add(album);
				return true;
			}
			else {
				return album.AddTrack(track, title, length);
			}
		}

		public Int32 Count {
			get { return albums.Count; }
		}
	}
}
