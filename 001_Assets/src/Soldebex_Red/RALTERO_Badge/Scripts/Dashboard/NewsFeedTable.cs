/*
 * Shows newsfeed titles in the cells of the inherited table. Each frame, Update requests the feed
 * from the Raltero service until one request has gone out without throwing. While no feed is
 * present, every cell shows a Loading text that changes once a second. When the feed arrives, the
 * handler fills the cells with the first items in order and builds a pool of indices. If
 * CycleNewsfeed is set, every NumSecsForNewsCycle seconds the cells are refilled with items drawn
 * at random from that pool, with no repeats, and the pool is refilled once it runs dry.
 */
using System;
using Raltero.Api;
using Raltero.Utils;
using UnityEngine;
using System.Collections;

public class NewsFeedTable : Table
{    
    /// <summary>
    /// Default cycle length in seconds, copied into the public field; a value set in the inspector
    /// overrides it.
    /// </summary>
    const float NEWSFEED_UPDATE_PERIOD = 30.0f;
    const float LOADING_MESSAGE_UPDATE_PERIOD = 1.0f;
    const string LOADING_MESSAGE_BASE = "Loading";

    public float NumSecsForNewsCycle = NEWSFEED_UPDATE_PERIOD;
    public bool CycleNewsfeed = false;
    
    private IRalteroNewsfeed _newsFeed = null;
    private string _loadingMessage = LOADING_MESSAGE_BASE;
    /// <summary>
    /// Feed indices not yet drawn in the current random cycle. Each draw removes one, and the pool
    /// is refilled when it is empty.
    /// </summary>
    private ArrayList _validNewsFeedIndices = null;

    private float _newsFeedCycleCounter = 0.0f;
    private float _loadMessageUpdateCounter = 0.0f;
    /// <summary>
    /// Set only after GetNewsFeed returns without throwing, so the feed is requested once. A throw
    /// leaves it false, and Update tries again next frame.
    /// </summary>
    private bool _newsfeedQueried = false;
    /// <summary>
    /// The feed index shown in each cell, by cell position. The move methods shift these by one.
    /// </summary>
    private ArrayList _displayedNewsfeedIDs = null;
    private ArrayList _dummyNewsFeedItems = null;

    void Start()
    {
        this.DisplayLoadingMessage();
    }
    
    void Update()
    {
        if(RalteroApplication.Instance != null && RalteroApplication.Instance.GetService<IRalteroService>() != null && !_newsfeedQueried)
        {
            try
            {
                RalteroApplication.Instance.GetService<IRalteroService>().GetNewsFeed(this.GetNewsfeedHandler);
                _newsfeedQueried = true;
            }
            catch
            {
                _newsfeedQueried = false;
            }
        }

        // Until the newsfeed has arrived, display "Loading..." text
        if(_newsFeed != null)
        {
            if(CycleNewsfeed)
            {
                // The counter crosses the period on one frame and the cycle runs on the next, so
                // each cycle takes the period plus one frame.
                if(_newsFeedCycleCounter < NumSecsForNewsCycle)
                {
                    _newsFeedCycleCounter += Time.deltaTime;
                }
                else
                {
                    _newsFeedCycleCounter = 0.0f;
                    DoCycleNewsFeed();
                }
            }
        }
        else
        {
            // Same two-step timing as the cycle counter, so the dots change about once a second
            // while the feed is null.
            if (_loadMessageUpdateCounter < LOADING_MESSAGE_UPDATE_PERIOD)
            {
                _loadMessageUpdateCounter += Time.deltaTime;
            }
            else
            {
                _loadMessageUpdateCounter = 0.0f;
                DisplayLoadingMessage();
            }
        }
    }

    /// <summary>
    /// Draws one random index per cell from the pool and removes it. With 5 items and 3 cells, the
    /// first cycle shows 3 of them. The next shows the other 2, returns early and leaves the third
    /// cell with its old title. The one after that refills the pool.
    /// </summary>
    private void DoCycleNewsFeed()
    {
        // if we have iterated through the entire list, init newsfeed indices again
        if (_validNewsFeedIndices.Count == 0)
        {
            InitValidNewsFeedIndices();
        }

        // Cleared before drawing, so after an early return it holds fewer entries than there are
        // cells.
        _displayedNewsfeedIDs.Clear();
        for (int i = 0; i < this.NumberOfCells; i++)
        {
            if (_validNewsFeedIndices.Count == 0)
                return;

            int randomIndex = UnityEngine.Random.Range(0, _validNewsFeedIndices.Count);
            int newsfeedIndex = (int)_validNewsFeedIndices[randomIndex];
            _displayedNewsfeedIDs.Add(newsfeedIndex);
            RalteroNewsfeedItem newsfeedItem = _newsFeed[newsfeedIndex];
            this.SetTableCellText(i, newsfeedItem.Title);
            _validNewsFeedIndices.RemoveAt(randomIndex);
        }
    }

    /// <summary>
    /// Appends every index from 0 to Count - 1. The list must already exist. Both callers pass it
    /// empty or newly made, so no index is added twice.
    /// </summary>
    private void InitValidNewsFeedIndices()
    {
        for (int i = 0; i < _newsFeed.Count; i++)
        {
            _validNewsFeedIndices.Add(i);
        }
    }

    /// <summary>
    /// Shows feed items 0, 1, 2 and so on in cell order. With 2 items and 4 cells, cells 2 and 3
    /// keep their Loading text and the displayed list has 2 entries.
    /// </summary>
    private void PopulateNewsFeedTable()
    {
        _displayedNewsfeedIDs = new ArrayList();
        RalteroNewsfeedItem newsfeedItem;
        int newsfeedIndex = 0;
        for (int i = 0; i < this.NumberOfCells; i++)
        {
            if (newsfeedIndex < _newsFeed.Count)
            {
                _displayedNewsfeedIDs.Add(newsfeedIndex);
                newsfeedItem = _newsFeed[newsfeedIndex];
                this.SetTableCellText(i, newsfeedItem.Title);
                newsfeedIndex++;
            }
        }

        _validNewsFeedIndices = new ArrayList();
        InitValidNewsFeedIndices();
    }

    /// <summary>
    /// Callback for the GetNewsFeed request. Once _newsFeed is set, Update stops the loading text
    /// and, if CycleNewsfeed is on, starts the cycle timer.
    /// </summary>
    private void GetNewsfeedHandler(AsyncCallResult result)
    {
        _newsFeed = result.GetResult<IRalteroNewsfeed>();
        this.PopulateNewsFeedTable();
    }

    /// <summary>
    /// Steps the text through Loading. → Loading.. → Loading... and back. The starting value
    /// Loading falls to the else branch, so the first call shows Loading.
    /// </summary>
    private void DisplayLoadingMessage()
    {
        if (_loadingMessage == "Loading.")
        {
            _loadingMessage = "Loading..";
        }
        else if (_loadingMessage == "Loading..")
        {
            _loadingMessage = "Loading...";
        }
        else
        {
            _loadingMessage = "Loading.";
        }

        for (int i = 0; i < this.NumberOfCells; i++)
        {
            this.SetTableCellText(i, _loadingMessage);
        }
    }

    private void InitDummyNewsFeedItems(int numNewsfeedItems)
    {
        _dummyNewsFeedItems = new ArrayList();
        RalteroNewsfeedItem dummyNewsfeedItem;
        for (int i = 0; i < numNewsfeedItems; i++)
        {
            dummyNewsfeedItem = new RalteroNewsfeedItem("THIS IS DUMMY NEWS FEED ITEM " + i.ToString(), "DUMMY LINK");
            _dummyNewsFeedItems.Add(dummyNewsfeedItem);
        }
    }

    /// <summary>
    /// When the last cell isn't already showing the final item, every cell moves to the next item:
    /// with cells showing 0 to 3 of 10 items, they become 1 to 4. Nothing happens while cycling is
    /// on.
    /// </summary>
    private void MoveUpNewsFeedByOneItem()
    {
        if (CycleNewsfeed)
            return;

        // If the last displayed item index is not the last newsfeed item, move the table up by one item
        int index = (int)_displayedNewsfeedIDs[this.NumberOfCells - 1];
        if (index < _newsFeed.Count - 1)
        {
            for (int i = 0; i < this.NumberOfCells; i++)
            {
                this.ResetTableCell(i);
            }

            int indexOfNewsfeedItem;
            RalteroNewsfeedItem newsfeedItem;
            for (int i = 0; i < this.NumberOfCells; i++)
            {
                indexOfNewsfeedItem = (int)_displayedNewsfeedIDs[i] + 1;
                newsfeedItem = _newsFeed[indexOfNewsfeedItem];
                this.SetTableCellText(i, newsfeedItem.Title);
                _displayedNewsfeedIDs[i] = indexOfNewsfeedItem;
            }
        }
    }

    /// <summary>
    /// The reverse of the upward move: each cell steps back one item, unless the first cell already
    /// shows item 0.
    /// </summary>
    private void MoveDownNewsFeedByOneItem()
    {
        if (CycleNewsfeed)
            return;

        // If the first displayed item index is not the first newsfeed item, move the table down by one item
        int index = (int)_displayedNewsfeedIDs[0];
        if (index > 0)
        {
            for (int i = 0; i < this.NumberOfCells; i++)
            {
                this.ResetTableCell(i);
            }

            int indexOfNewsfeedItem;
            RalteroNewsfeedItem newsfeedItem;
            for (int i = 0; i < this.NumberOfCells; i++)
            {
                indexOfNewsfeedItem = (int)_displayedNewsfeedIDs[i] - 1;
                newsfeedItem = _newsFeed[indexOfNewsfeedItem];
                this.SetTableCellText(i, newsfeedItem.Title);
                _displayedNewsfeedIDs[i] = indexOfNewsfeedItem;
            }
        }
    }
}
