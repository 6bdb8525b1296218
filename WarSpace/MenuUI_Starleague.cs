using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Star League table, fetched in pages as the list is dragged to its end. The class toggles form a
/// bitmask filter.
/// </summary>
public class MenuUI_Starleague : MonoBehaviour
{
    /// <summary>LeagueTable (Grid)</summary>
	public UIGrid LeagueTable;
    /// <summary>Class Toggles (Lightweight - Superheavyweight)</summary>
	public UIToggle[] classToggles;
    /// <summary>No Qualified Ships (Label)</summary>
	public UILabel noQualified;
    /// <summary>Table Row Prefab</summary>
	public GameObject TableRowPrefab;
    /// <summary>Drag Panel</summary>
	public UIScrollView dragPanel;

	private Request request;
	/// <summary>
	/// Row range for the next request. Enabling the page or clicking a class resets it to 0 to 50.
	/// </summary>
	private int rangeStart;
	private int rangeEnd = 10;

	
	/// <summary>
	/// Initializes this instance.
	/// </summary>
	void Start()
	{
		dragPanel.onDragFinished += OnDragFinished;
		foreach(UIToggle t in classToggles)
		{
			// A class click drops any pending request and its handler, so the refresh below isn't
			// blocked and the old reply is ignored.
			UIEventListener.Get(t.gameObject).onClick += delegate(GameObject o){
				// Refresh the main list
				rangeStart = 0;
				rangeEnd = 50;
				if(request != null)
				{
					request.OnComplete -= OnLeagueRequestComplete;
					request = null;
				}
				RefreshForSelection(true);
			};
		}
	}
	
	
	/// <summary>
	/// Raises the enable event.
	/// </summary>
	void OnEnable()
	{
		// Refresh the main list
		rangeStart = 0;
		rangeEnd = 50;
		RefreshForSelection(true);
	}
	
	
	/// <summary>
	/// Raises the drag finished event.
	/// </summary>
	void OnDragFinished ()
	{
		Vector3 pos = dragPanel.GetComponent<UIPanel>().CalculateConstrainOffset(dragPanel.bounds.min, dragPanel.bounds.max);
		// A negative y offset is taken as the list being dragged past its end, which loads the
		// next page.
		if(pos.y < 0)
		{
			RefreshForSelection(false);
		}
	}
	
	
	private void RefreshForSelection(bool clear)
	{
		// Only one request can be in flight. Refreshes requested meanwhile are dropped.
		if(request != null)
		{
			return;
		}
		
		if(clear == true)
		{
			foreach(Transform t in LeagueTable.transform)
			{
				Destroy(t.gameObject);
			}
		}
		
		int shipType = 0;
		for(int i=0;i<classToggles.Length;i++){
			if(classToggles[i].value == true){
				// The shift binds looser than the addition, so this is 1 << i and toggle i sets
				// bit i. For example, with the first and third toggles on the filter is 1 + 4 = 5.
				shipType += 1 << 0 + i;
			}
		}
		
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("f","28");
		
		param.Add("fil",shipType.ToString()); // xl, l, m, h, xh, xxh
		param.Add("s",rangeStart);
		param.Add("e",rangeEnd);
		request = Interop.Instance.SendRequest(param, Interop.OperationCodes.Runtime);
		request.OnComplete += OnLeagueRequestComplete;
		// Tag carries clear to the reply, so only a fresh list resets the scroll position.
		request.Tag = clear;
	}
	
	
	/// <summary>
	/// Raises the league request complete event.
	/// </summary>
	void OnLeagueRequestComplete ()
	{
		Dictionary<string, object> response = Request.current.Response;
		// If the reply is null or the page was hidden, the rows are cleared and nothing is built.
		if(response != null && gameObject.activeInHierarchy)
		{
			
			foreach(KeyValuePair<string, object> kv in response)
			{
				GameObject o = GameObject.Instantiate(TableRowPrefab) as GameObject;
				MenuUI_StarLeagueItem li = o.GetComponent<MenuUI_StarLeagueItem>();
				li.GetComponent<UIWidget>().SetAnchor(dragPanel.gameObject, 0, -50, -32, 0);
				li.GetComponent<UIWidget>().bottomAnchor.target = null;
				li.GetComponent<UIWidget>().topAnchor.target = null;
				// The name is the 1-based rank padded to nine digits, so names sort in rank order.
				// For example, key "4" becomes "000000005".
				li.name = (int.Parse(kv.Key) + 1).ToString("D9");
				li.transform.parent = LeagueTable.transform;
			
				Dictionary<string, object> ranking = kv.Value as Dictionary<string, object>;
				
				// Set my rank number
				li.rank.text = (int.Parse(kv.Key) + 1).ToString();
				
				// weight class of ship
				li.weightClass.text = Utilities.WeightToClassShort(int.Parse(ranking["str"].ToString()));
				
				// my player name
				li.playerName.text = ranking["user"].ToString();
				
				// my ship name
				li.shipName.text = ranking["ship"].ToString();
				
				// My wins blah blah
				li.wins.text = ranking["w"].ToString();
				li.draws.text = ranking["d"].ToString();
				li.losses.text = ranking["l"].ToString();
				
				// My Win percentage (ratio)
				li.rating.text = double.Parse(ranking["rat"].ToString()).ToString("0.0");
				
				// HIGHLIGHTING MY RANK!!!!! 
				if(li.playerName.text == Player.Local.Username)
				{
					li.GetComponentInChildren<UISprite>().color = new Color(0.5f,0.5f,1f,0.3f);;
					li.playerName.text = "You";
				}
				
				li.transform.localScale = Vector3.one;
				li.transform.localPosition = Vector3.zero;
				li.gameObject.SetActive(true);
			}
			
			
			// The next page starts after the rows now shown. For example, with 50 rows the next
			// request asks for 51 to 100.
			rangeStart = LeagueTable.transform.childCount + 1;
			rangeEnd = LeagueTable.transform.childCount + 50;
			
			noQualified.gameObject.SetActive(LeagueTable.transform.childCount == 0);
			
			if(gameObject.activeInHierarchy)
				StartCoroutine("RefreshGrid", request.Tag);
		}
		else
		{
			foreach(Transform t in LeagueTable.transform)
			{
				Destroy(t.gameObject);
			}
			this.request = null;
			return;
		}
		
		request.OnComplete -= OnLeagueRequestComplete;
		request = null;
	
	}
	
	
	/// <summary>
	/// Refreshs the grid.
	/// </summary>
	private IEnumerator RefreshGrid(object reset)
	{
		yield return new WaitForEndOfFrame();
		// reset is the bool from request.Tag. Appended pages keep the reader's scroll position.
		if((bool)reset) dragPanel.ResetPosition();
		yield return new WaitForEndOfFrame();
		LeagueTable.repositionNow = true;
		// Turn off / on everything to get colliders in proper places.
		foreach(Transform t in LeagueTable.transform)
		{
			t.gameObject.SetActive(true);
		}
		LeagueTable.repositionNow = true;
		if((bool)reset) dragPanel.ResetPosition();
		yield return new WaitForEndOfFrame();
	}
}
