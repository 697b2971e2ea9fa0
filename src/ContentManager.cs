/*
 * Reads the Contents JSON resource into a list, through the ContentList wrapper object, and makes
 * the first entry active, so that list must not be empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Content {
	public string title;
	public int year;
	public bool isFreeContent;
}

public class ContentManager {
	public List<Content> contents;

	public Content Active { get; set; }

	public ContentManager() {
		contents = JsonUtility.FromJson<ContentList>(Resources.Load<TextAsset>("Contents").text).contents;
		Active = contents[0];
	}

	[Serializable]
	private class ContentList {
		public List<Content> contents;
	}
}
