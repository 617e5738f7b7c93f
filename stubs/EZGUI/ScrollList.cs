// Stand-in for the EZ GUI library: the vertical scroll list. Items are stacked from the top of the
// viewable area (centred on the list) under a "Mover" child, itemSpacing apart; scrolling moves the
// mover. ScrollPosition is 0..1 over the content height less the view height and may pass either end.
// Items outside the viewable area are deactivated, those inside activated. ScrollToItem scrolls over
// the following updates.
using System.Collections.Generic;
using UnityEngine;

public interface IUIListObject
{
	GameObject gameObject { get; }
	Transform transform { get; }
	Vector2 TopLeftEdge { get; }
	Vector2 BottomRightEdge { get; }
}

// The root of a list item prefab; width and height are the item's size.
public class UIListItemContainer : MonoBehaviour, IUIListObject
{
	public float width;
	public float height;

	GameObject IUIListObject.gameObject
	{
		get { return gameObject; }
	}

	Transform IUIListObject.transform
	{
		get { return transform; }
	}

	public Vector2 TopLeftEdge
	{
		get { return new Vector2(-width / 2f, height / 2f); }
	}

	public Vector2 BottomRightEdge
	{
		get { return new Vector2(width / 2f, -height / 2f); }
	}
}

public class UIScrollList : MonoBehaviour
{
	public Vector2 viewableArea;
	public float itemSpacing;
	public bool positionItemsImmediately = true;

	private List<UIListItemContainer> items = new List<UIListItemContainer>();
	private float scrollPos;
	private Transform mover;
	private bool autoScrolling;
	private float scrollFrom, scrollTo, scrollDuration, scrollElapsed;

	public int Count
	{
		get { return items.Count; }
	}

	public float ContentExtents
	{
		get
		{
			float extents = 0f;
			foreach (UIListItemContainer item in items)
				extents += item.height + itemSpacing;
			return extents;
		}
	}

	public float ScrollPosition
	{
		get { return scrollPos; }
		set { ScrollListTo_Internal(value); }
	}

	private float AmountOfPlay
	{
		get { return ContentExtents - viewableArea.y; }
	}

	// How far the content is scrolled up, in list units.
	private float Offset
	{
		get { return AmountOfPlay > 0f ? scrollPos * AmountOfPlay : 0f; }
	}

	private Transform Mover
	{
		get
		{
			if (mover == null)
			{
				mover = new GameObject("Mover").transform;
				mover.parent = transform;
				mover.localPosition = Vector3.zero;
			}
			return mover;
		}
	}

	public void ScrollListTo_Internal(float pos)
	{
		scrollPos = pos;
		PositionItems();
	}

	// Starts a scroll that brings the item to the middle of the view, as far as the list can scroll;
	// the list's Update carries it out over scrollTime (0: at the next update).
	public void ScrollToItem(int index, float scrollTime)
	{
		if (index < 0 || index >= items.Count || AmountOfPlay <= 0f)
			return;
		scrollFrom = scrollPos;
		scrollTo = Mathf.Clamp01(-items[index].transform.localPosition.y / AmountOfPlay);
		scrollDuration = scrollTime;
		scrollElapsed = 0f;
		autoScrolling = true;
	}

	void Update()
	{
		if (!autoScrolling)
			return;
		scrollElapsed += Time.deltaTime;
		float t = scrollDuration > 0f ? Mathf.Clamp01(scrollElapsed / scrollDuration) : 1f;
		ScrollListTo_Internal(scrollFrom + (scrollTo - scrollFrom) * t);
		autoScrolling = t < 1f;
	}

	public IUIListObject CreateItem(GameObject prefab)
	{
		return CreateItem(prefab, items.Count);
	}

	public IUIListObject CreateItem(GameObject prefab, int insertIndex)
	{
		float offset = Offset;
		GameObject go = Instantiate(prefab) as GameObject;
		go.transform.parent = Mover;
		go.transform.localScale = prefab.transform.localScale;
		UIListItemContainer item = go.GetComponent<UIListItemContainer>();
		items.Insert(insertIndex, item);
		KeepOffset(offset);
		return item;
	}

	public IUIListObject GetItem(int index)
	{
		return index >= 0 && index < items.Count ? items[index] : null;
	}

	public void RemoveItem(int index, bool destroy)
	{
		float offset = Offset;
		UIListItemContainer item = items[index];
		items.RemoveAt(index);
		if (destroy)
			Destroy(item.gameObject);
		KeepOffset(offset);
	}

	public void ClearList(bool destroy)
	{
		if (destroy)
		{
			foreach (UIListItemContainer item in items)
				Destroy(item.gameObject);
		}
		items.Clear();
		ScrollListTo_Internal(0f);
	}

	// When the content changes, the view keeps its distance from the top of the content.
	private void KeepOffset(float offset)
	{
		if (AmountOfPlay > 0f)
			scrollPos = offset / AmountOfPlay;
		PositionItems();
	}

	private void PositionItems()
	{
		float offset = Offset;
		float halfView = viewableArea.y / 2f;
		Mover.localPosition = new Vector3(0f, offset, 0f);

		float top = halfView;
		foreach (UIListItemContainer item in items)
		{
			float y = top - item.height / 2f;
			item.transform.localPosition = new Vector3(0f, y, 0f);
			float shownY = y + offset;
			item.gameObject.SetActive(shownY + item.height / 2f > -halfView && shownY - item.height / 2f < halfView);
			top -= item.height + itemSpacing;
		}
	}
}
