/*
 * Shows the bag as a list of item rows built from the cached Bag, sorted by quantity or by name,
 * or kept in an order the player set by dragging. Start wires the buttons, subscribes to BagSys
 * updates and reloads the sort mode and custom-order flag from PlayerPrefs. Each rebuild clears
 * the rows, derives the items, orders them, creates a prefab row with a drag handler per item,
 * then saves the row names as the stored order. Sorting with the button turns custom order off; a
 * drop turns it back on.
 */
using Assets.Scripts._01Commd;
using Assets.Scripts._02Sys;
using JetBrains.Annotations;
using Protocol.DBModel;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BagUI : UIRoot
{
	private void Start()
	{
		btn_close.onClick.AddListener(OnBtnCloseClick);
		btn_sort.onClick.AddListener(OnSortButtonClick);

		// 订阅 BagSys 的背包更新事件
		MonoSingleton<BagSys>.Instance.BagListUpdated += RefreshBagList;

		// 加载保存的排序模式和自定义排序状态
		LoadSortMode();
		LoadCustomOrderStatus();
	}

	/// <summary>
	/// Starts true, so Update builds nothing until something clears it; RefreshBagList clears it
	/// and builds at once, which lets Update build once more on the next frame the panel is active.
	/// </summary>
	private bool isBagListDisplayed = true; // 标记是否展示过列表

	[SerializeField]
	private Button btn_close;
	[SerializeField]
	private Button btn_sort;

	[SerializeField]
	private GameObject main;

	[SerializeField]
	private GameObject TaskItemPrefab;

	[SerializeField]
	private Transform contentTransform;

	private enum SortMode
	{
		Quantity,
		Alphabet
	}

	private List<Item> itemList;
	private SortMode currentSortMode;
	private bool isCustomOrder;

	private void Update()
	{
		if (main.activeSelf && !isBagListDisplayed)
		{
			DisplayBagList();
			isBagListDisplayed = true; // 标记已展示
		}
	}

	private void DisplayBagList()
	{
		// 清空现有任务列表
		foreach (Transform child in contentTransform)
		{
			Destroy(child.gameObject);
		}
		// Destroy only takes effect at the end of the frame, so detaching keeps the old rows out
		// of contentTransform; without it SaveItemOrder below would also read names from them.
		contentTransform.DetachChildren();

		// 检查 cacheSvc 和 cacheSvc.bag 是否为空
		if (cacheSvc == null)
		{
			Debug.LogError("cacheSvc is null");
			return;
		}

		if (cacheSvc.bag == null)
		{
			Debug.LogError("cacheSvc.bag is null");
			return;
		}

		// 获取物品列表
		itemList = GetItemListFromBag(cacheSvc.bag).ToList();

		// 如果自定义排序已启用，应用保存的排序
		if (isCustomOrder)
		{
			ApplySavedOrder();
		}
		else
		{
			SortItemList();
		}

		// 实例化任务项并设置文本
		foreach (var item in itemList)
		{
			GameObject itemObj = GameObject.Instantiate(TaskItemPrefab, contentTransform);
			var itemUI = itemObj.GetComponent<ItemUI>();
			itemUI.SetItem(item);

			// 添加拖拽处理组件
			var dragHandler = itemObj.AddComponent<ItemDragHandler>();
			dragHandler.OnItemDropped += OnItemDropped;
		}

		// Saving after every build keeps the stored order equal to the rows just shown, even when
		// they came from a sort.
		SaveItemOrder();
	}
	private void OnBtnCloseClick() => MonoSingleton<UIMgr>.Instance.SwitchUI<LobbyUI>();

	private void OnSortButtonClick()
	{
		// Cycles by the enum's member count: with two modes, Quantity (0) becomes (0+1)%2 = 1,
		// Alphabet, and Alphabet wraps back to Quantity.
		currentSortMode = (SortMode)(((int)currentSortMode + 1) % Enum.GetNames(typeof(SortMode)).Length);
		isCustomOrder = false;
		SaveSortMode();
		SaveCustomOrderStatus();
		RefreshBagList();
	}

	private void RefreshBagList()
	{
		isBagListDisplayed = false; // 重置展示标志以便刷新
		DisplayBagList();
	}

	/// <summary>
	/// Only resources with a positive count become items, so an empty bag yields an empty list and
	/// no rows.
	/// </summary>
	private List<Item> GetItemListFromBag(Bag bag)
	{
		var items = new List<Item>();
		if (bag.GoldCoinsNum > 0)
			items.Add(new Item { Name = "GoldCoins", Quantity = bag.GoldCoinsNum });
		if (bag.MasonryNum > 0)
			items.Add(new Item { Name = "Masonry", Quantity = bag.MasonryNum });
		if (bag.SpiritNum > 0)
			items.Add(new Item { Name = "Spirit", Quantity = bag.SpiritNum });
		if (bag.LoveNum > 0)
			items.Add(new Item { Name = "Love", Quantity = bag.LoveNum });

		return items;
	}

	private void SortItemList()
	{
		if (currentSortMode == SortMode.Quantity)
		{
			itemList = itemList.OrderByDescending(item => item.Quantity).ToList();
		}
		else if (currentSortMode == SortMode.Alphabet)
		{
			itemList = itemList.OrderBy(item => item.Name).ToList();
		}
	}

	/// <summary>
	/// Called by each row's drag handler; the current child order under contentTransform becomes
	/// the saved custom order.
	/// </summary>
	private void OnItemDropped()
	{
		isCustomOrder = true; // 标记为自定义排序顺序
		SaveItemOrder();
		SaveCustomOrderStatus();
	}

	private void SaveSortMode()
	{
		PlayerPrefs.SetInt("SortMode", (int)currentSortMode);
		PlayerPrefs.Save();
	}

	private void LoadSortMode()
	{
		if (PlayerPrefs.HasKey("SortMode"))
		{
			currentSortMode = (SortMode)PlayerPrefs.GetInt("SortMode");
		}
		else
		{
			currentSortMode = SortMode.Quantity; // 默认排序模式
		}
	}

	private void SaveItemOrder()
	{
		List<string> itemOrder = new List<string>();
		foreach (Transform child in contentTransform)
		{
			var itemUI = child.GetComponent<ItemUI>();
			itemOrder.Add(itemUI.GetItem().Name);
		}

		var orderString = string.Join(",", itemOrder);
		PlayerPrefs.SetString("CustomOrder", orderString);
		PlayerPrefs.Save();
	}

	private void SaveCustomOrderStatus()
	{
		PlayerPrefs.SetInt("IsCustomOrder", isCustomOrder ? 1 : 0);
		PlayerPrefs.Save();
	}

	private void LoadCustomOrderStatus()
	{
		isCustomOrder = PlayerPrefs.GetInt("IsCustomOrder", 0) == 1;
	}

	private void ApplySavedOrder()
	{
		if (PlayerPrefs.HasKey("CustomOrder"))
		{
			var orderString = PlayerPrefs.GetString("CustomOrder");
			var itemOrder = orderString.Split(',').ToList();

			// Items are ranked by their position in the saved names, and a name missing there gets
			// IndexOf -1 and sorts first: with saved order Love,GoldCoins and items GoldCoins,
			// Spirit, Love the keys are 1, -1, 0, giving Spirit, Love, GoldCoins.
			itemList = itemList.OrderBy(item => itemOrder.IndexOf(item.Name)).ToList();
		}
	}
}
