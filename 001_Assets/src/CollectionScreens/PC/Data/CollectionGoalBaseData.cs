/*
 * Abstract static definition of a collection goal that supplies translated title and description
 * text to the UI; each subclass names its paired progress type through GetSyncDataType.
 */
using UnityEngine;
using System;

public abstract class CollectionGoalBaseData
{
	public string id;
	public string titleStrId;
	public string descStrId;
	public int target;
	public string imageId;
	public bool goldVersion;

	// for organization within the database
	public string collectionId;

	public abstract System.Type GetSyncDataType();

	protected CollectionGoalBaseData() {}

	public virtual string TitleText
	{
		get
		{
			return Text.Inst.TranslateIfContains(titleStrId);
		}
	}

	public virtual string DescriptionText
	{
		get
		{
			// The translated description's {0} receives target, so "Win {0} games" with target 5
			// reads "Win 5 games".
			return string.Format(Text.Inst.TranslateIfContains(descStrId), this.target);
		}
	}

	public virtual string ImageId
	{
		get { return imageId; }
	}

	public virtual bool ShouldShowInCollection()
	{
		return true;
	}
}
