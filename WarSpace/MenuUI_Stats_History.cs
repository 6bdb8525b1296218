/*
 * Shows the player's match history as a paged list with win, draw and loss totals. Each enable
 * resets the range to 0..25 and loads with clearing on. Dragging past the end while no request is
 * pending loads the next batch without clearing. OnGamesRequestComplete fills the totals and the
 * ratio, adds one row per "game" key and moves the range on; on failure it clears everything and
 * shows a prompt. The pending request is held in `request`, and its Tag carries whether the load
 * was a clearing one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MenuUI_Stats_History : MonoBehaviour 
{
	public UIGrid gamesGrid;
	public UIScrollView dragPanel;
	public GameObject GameItemPrefab;
	
	public UILabel wins;
	public UILabel draws;
	public UILabel losses;
	public UILabel winRatio;
	public UILabel noGamesPlayed;
	
	/// <summary>
	/// Sent as "s" and "e". After each load they become childCount+1 and childCount+15. For
	/// example, 25 rows lead to a next request for 26 to 40.
	/// </summary>
	int rangeStart = 0;
	int rangeEnd = 25;
	
	private Request request;
	
	
	
	// Use this for initialization
	void Start ()
	{
		dragPanel.onDragFinished += OnDragFinished;
	}
	
	void OnDragFinished ()
	{
		Vector3 pos = dragPanel.GetComponent<UIPanel>().CalculateConstrainOffset(dragPanel.bounds.min, dragPanel.bounds.max);
		// A negative y constrain offset is taken as the list being dragged past its end, which
		// triggers the next page, but only when no request is pending.
		if(pos.y < 0 && request == null)
		{
			RefreshUI(false);
		}
	}
	
	void OnEnable()
	{
		rangeStart = 0;
		rangeEnd = 25;
		RefreshUI(true);
	}
	
	private void RefreshUI(bool clear)
	{
		if(clear)
		{
			// A clearing load blanks the totals and removes every row before the new data arrives.
			wins.text = "-";
			draws.text = "-";
			losses.text = "-";
			
			foreach(Transform t in gamesGrid.transform)
			{
				Destroy(t.gameObject);
			}
		}
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("f", "11");
		param.Add("s",rangeStart);
		param.Add("e",rangeEnd);
		this.request = Interop.Instance.SendRequest(param, Interop.OperationCodes.Runtime);
		this.request.OnComplete += OnGamesRequestComplete;
		this.request.Tag = clear;
	}
	
	void OnGamesRequestComplete ()
	{
		Dictionary<string, object> response = Request.current.Response;
		if(response != null && Request.current.successful)
		{
			// The response must contain "w", "d" and "l"; int.Parse throws if a value is not
			// numeric.
			int w = int.Parse(response["w"].ToString());
			int d = int.Parse(response["d"].ToString());
			int l = int.Parse(response["l"].ToString());
			
			wins.text = "Won\n"+w;
			draws.text = "Drawn\n"+d;
			losses.text = "Lost\n"+l;
			
			// The ratio is wins divided by draws plus losses. For example, w=6, d=1, l=2 gives
			// "2.00 : 1". When there are no draws or losses it shows "6 : 0", which avoids
			// dividing by zero.
			if((d+l) == 0)
				winRatio.text = "Win Ratio\n"+w + " : 0";
			else
				winRatio.text = "Win Ratio\n"+(((float)w/(d+l)).ToString("0.00 ")) + ": 1";
			
			
			foreach(KeyValuePair<string, object> kv in response)
			{
				if(kv.Key.Contains("game"))
				{
					GameObject o = GameObject.Instantiate(GameItemPrefab) as GameObject;
					MenuUI_HistoricalGameItem hi = o.GetComponent<MenuUI_HistoricalGameItem>();
					hi.GetComponent<UIWidget>().SetAnchor(dragPanel.gameObject, 0, -100, -32, 0);
					hi.GetComponent<UIWidget>().bottomAnchor.target = null;
			        hi.GetComponent<UIWidget>().topAnchor.target = null;
					hi.GetComponent<UIWidget>().UpdateAnchors();
					hi.GetComponent<UIWidget>().height = 100;
					// The name is the number after the first four characters of the key plus
					// rangeStart, padded to six digits so names sort in numeric order. For
					// example, "game3" with rangeStart 26 gives "000029".
					hi.name = (int.Parse(kv.Key.Remove(0,4)) + rangeStart).ToString("000000");
					hi.Data = kv.Value as Dictionary<string, object>;
					
					hi.transform.parent = gamesGrid.transform;
					
					hi.transform.localPosition = Vector3.zero;
					hi.transform.localScale = Vector3.one;
				}
			}
			
			noGamesPlayed.gameObject.SetActive(gamesGrid.transform.childCount == 0);
			
			rangeStart = gamesGrid.transform.childCount + 1;
			rangeEnd = gamesGrid.transform.childCount + 15;
			
			// Only a clearing load scrolls the panel back to its start, so loading more rows keeps
			// the user's scroll position.
			if(((bool)request.Tag) == true)
			{
				dragPanel.ResetPosition();
			}
			
			if(gameObject.activeInHierarchy)
				StartCoroutine("RefreshGrid", request.Tag);
		}
		else
		{
			
			// On failure, the totals and rows are cleared and a prompt is shown. The request is
			// still released so that later drags can load again.
			wins.text = "-";
			draws.text = "-";
			losses.text = "-";
			foreach(Transform t in gamesGrid.transform)
			{
				Destroy(t.gameObject);
			}
			MenuUI.Instance.GenericPrompt.Title.text = "Games";
			MenuUI.Instance.GenericPrompt.Detail.text = "Unable to retreive your games history at this time.";
			MenuUI.Instance.GenericPrompt.gameObject.SetActive(true);
			request.OnComplete -= OnGamesRequestComplete;
			request = null;
			return;
		}
		
		request.OnComplete -= OnGamesRequestComplete;
		request = null;
	}
	
	
	
	/// <summary>
	/// Waits until the end of the frame so that destroyed rows are gone before the grid repositions
	/// and all rows are switched on.
	/// </summary>
	IEnumerator RefreshGrid(object param)
	{
		yield return new WaitForEndOfFrame();
		gamesGrid.repositionNow = true;

		foreach(Transform t in gamesGrid.transform)
		{
			t.gameObject.SetActive(true);
		}
	}
}
