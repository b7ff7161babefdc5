/*
 * Flat offer record used as a SQLite row. ID is its auto-incrementing primary key, and every other
 * property is a plain column for store, dates, prices, item, brand, image and link fields.
 */
using System;
using Xamarin.Forms;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using SQLite.Net.Attributes;

namespace TodoXaml
{
 public class OfferLite
 {
  # region constructors
  public OfferLite ()
  {
  }
  # endregion
  /// <summary>
  /// These attributes apply to ID below; the blank lines between them do not detach them from it.
  /// </summary>
  [SQLite.Net.Attributes.PrimaryKey,SQLite.Net.Attributes.AutoIncrement]
  


  public int ID { get; set; }
  public string storename { get; set; }
  
public string oid { get; set; }
	

  /// <summary>
  /// The double-underscore timestamps are DateTimeOffset, while OfferFrom and OfferUntil below are
  /// DateTime, so only the first pair keeps an offset from UTC.
  /// </summary>
  public DateTimeOffset __updatedAt {
   get;
   set;
  }

  public DateTimeOffset __createdAt {
   get;
   set;
  }

  public string StoreId {
   get;
   set;
  }

  public DateTime OfferFrom {
   get;
   set;
  }

	public DateTime OfferUntil {
		get;
		set;
	}

  public string OfferDescription {
   get;
   set;
  }

  public string OfferTitle {
   get;
   set;
  }


  public string OfferImageStr {
   get;
   set;
  }

	/// <summary>
	/// OfferPrice and Ahorro are floats, but RegularPrice further down is a string and must be
	/// parsed before any arithmetic with them.
	/// </summary>
	public float OfferPrice {
		get;
		set;
	}

	public float Ahorro {
		get;
		set;
	}

	public string Special {
		get;
		set;
	}

	public string RegularPrice {
		get;
		set;
	}
	public int nReg {
		get;
		set;
	}

	public string selImg {
		get;
		set;
	}

	public string CategoryId {
		get;
		set;
	}

	public string BrandId {
		get;
		set;
	}

	public string itemdesc {
		get;
		set;
	}

	public string itemid {
		get;
		set;
	}

	public string listImg {
		get;
		set;
	}

	public string ut_itemId {
		get;
		set;
	}

	public string ut_Id {
		get;
		set;
	}

	public int rowId {
		get;
		set;
	}
	public string StoreChainId {
		get;
		set;
	}

	public int OfferNumber {
		get;
		set;
	}

	public int IsRejected {
		get;
		set;
	}

	public string favoriteId {
		get;
		set;
	}

	public string BrandName {
		get;
		set;
	}

	public string RealmId {
		get;
		set;
	}

	public bool ShowImage {
		get;
		set;
	}

	public string OfferUrl {
		get;
		set;
	}

	public bool ShowCarousel {
		get;
		set;
	}

	public string CartURL {
		get;
		set;
	}

	public string CouponUrl {
		get;
		set;
	}

	public string CustServiceURL {
		get;
		set;
	}

 }
}
