/*
 * Reads and writes sidebar navigation icon choices in the Access database that the host
 * application has open, driving every DAO object through late-bound reflection calls. Each store
 * works in one of two modes, fixed at construction. In the text-keyed mode, items carry an
 * IconKey, and custom PNG icons live in a companion asset table. In the numbered mode, elements
 * store an integer icon number. Read must run before any save, because it records the original
 * values that each UPDATE compares against. Saves run in a separate workspace transaction and
 * commit only if every row updates exactly one record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
namespace AccessSidebar {
/// <summary>
/// Implements three store interfaces over one database connection. Every COM object it obtains is
/// released in a finally block, so Access does not keep references alive.
/// </summary>
internal sealed class AccessIconStore:IIconAssetStore,IIconStore,IIconPreviewStore{
    /// <summary>
    /// application is the host COM object. table and panelTable are the navigation table names.
    /// database is the file name captured at construction, which CurrentDatabase checks against
    /// later.
    /// </summary>
    readonly object application;readonly string table,panelTable,database;
    /// <summary>
    /// Maps each loaded item key to the icon value it had when read, or null for a database null.
    /// It is rebuilt on every Read, and after a commit it is updated to the saved values.
    /// </summary>
    Dictionary<string,string> originals;readonly SidebarControl owner;
    /// <summary>
    /// Keeps the derived name within 64 characters. For example, a table named "Nav" gives
    /// "Nav_Icons". A 70-character name gives its first 40 characters, an underscore, 12 hash
    /// characters and "_Icons", which is 59 characters in all.
    /// </summary>
    private string AssetTable{get{return table.Length>58?table.Substring(0,40)+"_"+HashName(table)+"_Icons":table+"_Icons";}}
    /// <summary>
    /// Returns the first 12 hex characters of the SHA-256 of the UTF-8 name. This stays stable for
    /// the same name, so the shortened asset table name is found again on later runs.
    /// </summary>
    static string HashName(string value){using(var sha=System.Security.Cryptography.SHA256.Create()){return BitConverter.ToString(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(value))).Replace("-","").Substring(0,12);}}
    /// <summary>
    /// Scans the TableDefs by index with a case-insensitive name match, releasing each definition
    /// before moving to the next.
    /// </summary>
    private bool HasAssetTable(object db){object tables=null;try{tables=Get(db,"TableDefs");for(int i=0;i<Convert.ToInt32(Get(tables,"Count"));i++){var td=Get(tables,"Item",i);try{if(string.Equals(Convert.ToString(Get(td,"Name")),AssetTable,StringComparison.OrdinalIgnoreCase))return true;}finally{Release(td);}}return false;}finally{Release(tables);}}
    /// <summary>
    /// Rejects a linked asset table, because a non-empty Connect string means a linked table. It
    /// also checks each of the three columns against its expected type code. A missing column fails
    /// inside the Item lookup, which Invoke reports as an error for that step.
    /// </summary>
    private void ValidateAssetTable(object db){object tables=null,td=null,fields=null;try{tables=Get(db,"TableDefs");td=Get(tables,"Item",AssetTable);if(!string.IsNullOrEmpty(Convert.ToString(Get(td,"Connect"))))throw new InvalidOperationException("The icon table must be local.");fields=Get(td,"Fields");foreach(var rule in new[]{new{Name="IconKey",Type=10},new{Name="Caption",Type=10},new{Name="PngBase64",Type=12}}){var f=Get(fields,"Item",rule.Name);try{if(Convert.ToInt32(Get(f,"Type"))!=rule.Type)throw new InvalidOperationException("Incorrect field type in the icon table: "+rule.Name);}finally{Release(f);}}}finally{Release(fields);Release(td);Release(tables);}}
    /// <summary>
    /// In numbered mode, returns a copy of the owner's embedded assets, or an empty list when there
    /// is no owner. Otherwise it decodes each stored row from Base64 and names the key of any row
    /// that fails to decode. Rows are ordered by caption, then key. A missing asset table gives an
    /// empty list rather than an error.
    /// </summary>
    public List<SidebarIcon> ReadAssets(){if(Numbered)return owner==null?new List<SidebarIcon>():owner.EmbeddedAssets.ToList();object db=null,rs=null;try{db=CurrentDatabase();var assets=new List<SidebarIcon>();if(!HasAssetTable(db))return assets;ValidateAssetTable(db);rs=Call(db,"OpenRecordset","SELECT [IconKey],[Caption],[PngBase64] FROM ["+AssetTable+"] ORDER BY [Caption],[IconKey]",4);while(!Convert.ToBoolean(Get(rs,"EOF"))){string key=Convert.ToString(Field(rs,"IconKey"));try{assets.Add(SidebarIcon.Stored(key,Convert.ToString(Field(rs,"Caption")),Convert.FromBase64String(Convert.ToString(Field(rs,"PngBase64")))));}catch(Exception ex){throw new InvalidOperationException("Corrupted custom icon: "+key+". "+ex.Message,ex);}Call(rs,"MoveNext");}if(assets.Select(i=>i.Key).Distinct().Count()!=assets.Count)throw new InvalidOperationException("Duplicate keys in the icon table.");return assets;}finally{if(rs!=null)try{Call(rs,"Close");}finally{Release(rs);}Release(db);}}
    /// <summary>
    /// Reduces the changed values to asset roots: "m:abc" and "u:abc" both become "u:abc". If there
    /// are no roots, it does nothing. When the asset table does not exist yet, every root must come
    /// from imports before the table is created. The TableDefs are then refreshed so the new table
    /// can be looked up.
    /// </summary>
    HashSet<string> SaveAssets(object db,IReadOnlyDictionary<string,string> changes,IEnumerable<SidebarIcon> imports){var roots=new HashSet<string>(changes.Values.Where(k=>k.StartsWith("u:")||k.StartsWith("m:")).Select(k=>"u:"+k.Substring(2)));if(roots.Count==0)return roots;var staged=imports.Where(i=>roots.Contains(i.Key)).ToDictionary(i=>i.Key);var asset=HasAssetTable(db);if(!asset){if(roots.Any(k=>!staged.ContainsKey(k)))throw new InvalidOperationException("Custom icon is missing from this database.");Call(db,"Execute","CREATE TABLE ["+AssetTable+"] ([IconKey] TEXT(32) PRIMARY KEY, [Caption] TEXT(255), [PngBase64] MEMO)",128);object refreshTables=Get(db,"TableDefs");try{Call(refreshTables,"Refresh");}finally{Release(refreshTables);}}
        // Existing rows are never overwritten. An import whose bytes differ from the stored row
        // aborts the save. A root that is absent from the table is inserted from its staged
        // import, with the caption cut to 255 characters. The returned roots tell SaveIcons which
        // custom keys are now backed by rows.
        ValidateAssetTable(db);object rs=null;try{rs=Call(db,"OpenRecordset",AssetTable,2);var existing=new Dictionary<string,string>();while(!Convert.ToBoolean(Get(rs,"EOF"))){existing.Add(Convert.ToString(Field(rs,"IconKey")),Convert.ToString(Field(rs,"PngBase64")));Call(rs,"MoveNext");}foreach(string key in roots){if(existing.ContainsKey(key)){SidebarIcon s;if(staged.TryGetValue(key,out s)&&existing[key]!=Convert.ToBase64String(s.PngBytes))throw new InvalidOperationException("The icon key has changed since it was loaded.");}else{SidebarIcon s;if(!staged.TryGetValue(key,out s))throw new InvalidOperationException("Custom icon is missing: "+key);Call(rs,"AddNew");SetField(rs,"IconKey",key);SetField(rs,"Caption",s.Label.Length>255?s.Label.Substring(0,255):s.Label);SetField(rs,"PngBase64",Convert.ToBase64String(s.PngBytes));Call(rs,"Update");}}}finally{if(rs!=null)try{Call(rs,"Close");}finally{Release(rs);}}return roots;}
    /// <summary>
    /// Writes one field of the current recordset row; the caller must be between AddNew and Update.
    /// </summary>
    static void SetField(object rs,string name,object value){object f=null,fld=null;try{f=Get(rs,"Fields");fld=Get(f,"Item",name);Set(fld,"Value",value);}finally{Release(fld);Release(f);}}
    /// <summary>
    /// True when the navigation table has an ElementIcon column. Every read and save then takes the
    /// integer-number path.
    /// </summary>
    internal bool Numbered{get;private set;}
    /// <summary>
    /// Uses the default panel table name.
    /// </summary>
    internal AccessIconStore(object application,string table):this(application,table,"tblSidebarPanels"){}
    internal AccessIconStore(object application,string table,string panelTable):this(application,table,panelTable,null){}
    /// <summary>
    /// Both table names are validated before use. The database name and the mode are read once
    /// here, from a CurrentDb object that is released immediately.
    /// </summary>
    internal AccessIconStore(object application,string table,string panelTable,SidebarControl owner){SidebarControl.ValidateTableName(table);SidebarControl.ValidateTableName(panelTable);this.application=application;this.table=table;this.panelTable=panelTable;this.owner=owner;object db=Call(application,"CurrentDb");try{database=Convert.ToString(Get(db,"Name"));Numbered=HasTable(db,table)&&HasField(db,table,"ElementIcon");}finally{Release(db);}}
    internal static object Get(object obj,string name,params object[] args){return Invoke(obj,name,BindingFlags.GetProperty,args);}
    internal static object Call(object obj,string name,params object[] args){return Invoke(obj,name,BindingFlags.InvokeMethod,args);}
    /// <summary>
    /// Unwraps nested TargetInvocationException layers down to the real COM error. It then rethrows
    /// that error with the member name, so messages show which DAO step failed.
    /// </summary>
    static object Invoke(object obj,string name,BindingFlags flags,object[] args){try{return obj.GetType().InvokeMember(name,flags|BindingFlags.OptionalParamBinding,null,obj,args,System.Globalization.CultureInfo.InvariantCulture);}catch(Exception ex){for(;ex is TargetInvocationException&&ex.InnerException!=null;ex=ex.InnerException);throw new InvalidOperationException("Access connection, step '"+name+"': "+ex.Message,ex);}}
    /// <summary>
    /// Unlike Get and Call, property sets are not wrapped, so failures surface as raw reflection
    /// exceptions.
    /// </summary>
    static void Set(object obj,string name,object value){obj.GetType().InvokeMember(name,BindingFlags.SetProperty,null,obj,new[]{value},System.Globalization.CultureInfo.InvariantCulture);}
    /// <summary>
    /// Only real COM objects are released. Null and managed values pass through untouched.
    /// </summary>
    static void Release(object obj){if(obj!=null&&System.Runtime.InteropServices.Marshal.IsComObject(obj))System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);}
    /// <summary>
    /// Guards against the user switching databases while the window is open. It releases the new
    /// handle before throwing, so nothing leaks.
    /// </summary>
    private object CurrentDatabase(){object db=Call(application,"CurrentDb");if(!string.Equals(database,Convert.ToString(Get(db,"Name")),StringComparison.OrdinalIgnoreCase)){Release(db);throw new InvalidOperationException("The open database has changed. Close and reopen the settings window.");}return db;}
    private void Validate(object db){ValidateTable(db,table);}
    /// <summary>
    /// The table must exist and must be local. An empty Connect string is taken to mean a local
    /// table.
    /// </summary>
    static void ValidateTable(object db,string name){if(!HasTable(db,name))throw new InvalidOperationException("Navigation table '"+name+"' was not found in this database. Select the correct local table on the Navigation tab and reopen Settings.");object tables=null,t=null;try{tables=Get(db,"TableDefs");t=Get(tables,"Item",name);if(!string.IsNullOrEmpty(Convert.ToString(Get(t,"Connect"))))throw new InvalidOperationException("The navigation table must be local.");}finally{Release(t);Release(tables);}}
    static bool HasTable(object db,string name){object tables=null;try{tables=Get(db,"TableDefs");for(int i=0;i<Convert.ToInt32(Get(tables,"Count"));i++){var td=Get(tables,"Item",i);try{if(string.Equals(Convert.ToString(Get(td,"Name")),name,StringComparison.OrdinalIgnoreCase))return true;}finally{Release(td);}}return false;}finally{Release(tables);}}
    /// <summary>
    /// Returns false when the column is absent. A missing table instead throws from the Item
    /// lookup.
    /// </summary>
    static bool HasField(object db,string tableName,string fieldName){object tables=null,td=null,fields=null;try{tables=Get(db,"TableDefs");td=Get(tables,"Item",tableName);fields=Get(td,"Fields");for(int i=0;i<Convert.ToInt32(Get(fields,"Count"));i++){var field=Get(fields,"Item",i);try{if(string.Equals(Convert.ToString(Get(field,"Name")),fieldName,StringComparison.OrdinalIgnoreCase))return true;}finally{Release(field);}}return false;}finally{Release(fields);Release(td);Release(tables);}}
    /// <summary>
    /// True only when the ItemID column has type code 10. SaveIcons uses this to choose a text or
    /// long parameter for the item key.
    /// </summary>
    static bool TextItemKey(object db,string tableName){object tables=null,td=null,fields=null,field=null;try{tables=Get(db,"TableDefs");td=Get(tables,"Item",tableName);fields=Get(td,"Fields");field=Get(fields,"Item","ItemID");return Convert.ToInt32(Get(field,"Type"))==10;}finally{Release(field);Release(fields);Release(td);Release(tables);}}
    static object Field(object recordset,string name){object fields=null,field=null;try{fields=Get(recordset,"Fields");field=Get(fields,"Item",name);return Get(field,"Value");}finally{Release(field);Release(fields);}}
    /// <summary>
    /// The PanelID column is optional. Without it, every row's panel is null. Rows follow
    /// SortOrder, then ItemID. A database null IconKey is kept as null rather than as an empty
    /// string, so the save's null-aware comparison still matches.
    /// </summary>
    public List<IconPickerRow> Read(){object db=null,rs=null;try{db=CurrentDatabase();Validate(db);if(Numbered)return ReadNumbered(db);bool hasPanel=HasField(db,table,"PanelID");rs=Call(db,"OpenRecordset","SELECT [ItemID], [Caption], [IconKey]"+(hasPanel?", [PanelID]":"")+" FROM ["+table+"] ORDER BY [SortOrder], [ItemID]",4);var rows=new List<IconPickerRow>();originals=new Dictionary<string,string>();while(!Convert.ToBoolean(Get(rs,"EOF"))){string key=Convert.ToString(Field(rs,"ItemID"));string caption=Convert.ToString(Field(rs,"Caption"));object iconValue=Field(rs,"IconKey");string icon=iconValue==DBNull.Value?null:Convert.ToString(iconValue);object panel=hasPanel?Field(rs,"PanelID"):null;originals.Add(key,icon);rows.Add(new IconPickerRow(key,caption,icon,panel==null||panel==DBNull.Value?null:Convert.ToString(panel)));Call(rs,"MoveNext");}return rows;}finally{if(rs!=null)try{Call(rs,"Close");}finally{Release(rs);}Release(db);}}
    /// <summary>
    /// Returns an empty list when panels are not configured, meaning the item table lacks PanelID
    /// or the panel table is missing. Hidden panels are filtered out by IsVisible&lt;&gt;0.
    /// </summary>
    public List<SidebarPanel> ReadPanels(){object db=null,rs=null;try{db=CurrentDatabase();Validate(db);if(Numbered)return ReadNumberedPanels(db);if(!HasField(db,table,"PanelID")||!HasTable(db,panelTable))return new List<SidebarPanel>();ValidateTable(db,panelTable);rs=Call(db,"OpenRecordset","SELECT [PanelID], [Caption] FROM ["+panelTable+"] WHERE [IsVisible]<>0 ORDER BY [SortOrder], [PanelID]",4);var panels=new List<SidebarPanel>();while(!Convert.ToBoolean(Get(rs,"EOF"))){panels.Add(new SidebarPanel(Convert.ToString(Field(rs,"PanelID")),Convert.ToString(Field(rs,"Caption")),"0"));Call(rs,"MoveNext");}return panels;}finally{if(rs!=null)try{Call(rs,"Close");}finally{Release(rs);}Release(db);}}
    /// <summary>
    /// A plain save with no imported icons.
    /// </summary>
    public void Save(IReadOnlyDictionary<string,string> changes){SaveIcons(changes,new SidebarIcon[0]);}
    public void SaveIcons(IReadOnlyDictionary<string,string> changes,IEnumerable<SidebarIcon> imports){
        // Numbered mode is sent elsewhere before the empty check. SaveNumbered makes its own empty
        // check.
        if(Numbered){SaveNumbered(changes, imports);return;}if(changes.Count==0)return;object current=null,engine=null,ws=null,db=null;bool inTxn=false;
        // The separate workspace with a unique name gives an explicit transaction on the same
        // file. It opens with the current database's Connect string. The key type is probed before
        // BeginTrans.
        try{current=CurrentDatabase();engine=Get(application,"DBEngine");ws=Call(engine,"CreateWorkspace","Sidebar"+Guid.NewGuid().ToString("N"),"Admin","",2);db=Call(ws,"OpenDatabase",database,false,false,Convert.ToString(Get(current,"Connect")));Validate(db);bool textKeys=TextItemKey(db,table);Call(ws,"BeginTrans");inTxn=true;
            // Asset rows are written inside the same transaction, so a later failure also rolls
            // them back.
            var assets=SaveAssets(db,changes,imports);
            // Each value must be either built-in or a custom key whose root was just saved. Each
            // UPDATE matches the original icon, treating null as equal to null. RecordsAffected
            // must therefore be 1. A value of 0 means another user changed or deleted the row, and
            // the whole transaction is abandoned. originals advances only after the commit.
            foreach(var pair in changes){if(!originals.ContainsKey(pair.Key)||(!SidebarIcon.IsBuiltIn(pair.Value)&&!((pair.Value.StartsWith("u:")||pair.Value.StartsWith("m:"))&&assets.Contains("u:"+pair.Value.Substring(2)))))throw new InvalidOperationException("Invalid icon selection.");object query=null,pars=null;try{query=Call(db,"CreateQueryDef","","PARAMETERS pNew Text(32), pOld Text(32), pItem "+(textKeys?"Text(255)":"Long")+"; UPDATE ["+table+"] SET [IconKey]=[pNew] WHERE [ItemID]=[pItem] AND ([IconKey]=[pOld] OR ([IconKey] Is Null AND [pOld] Is Null))");pars=Get(query,"Parameters");SetParameter(pars,"pNew",pair.Value);SetParameter(pars,"pOld",originals[pair.Key]??(object)DBNull.Value);SetParameter(pars,"pItem",textKeys?pair.Key:int.Parse(pair.Key,System.Globalization.CultureInfo.InvariantCulture));Call(query,"Execute",128);if(Convert.ToInt32(Get(query,"RecordsAffected"))!=1)throw new InvalidOperationException("A menu item has changed or been deleted since it was loaded. Nothing was saved. Close and reopen this window.");}finally{Release(pars);Release(query);}}Call(ws,"CommitTrans");inTxn=false;foreach(var pair in changes)originals[pair.Key]=pair.Value;
        }finally{if(inTxn&&ws!=null)try{Call(ws,"Rollback");}catch{}if(db!=null)try{Call(db,"Close");}catch{}if(ws!=null)try{Call(ws,"Close");}catch{}Release(db);Release(ws);Release(engine);Release(current);}
    }
    /// <summary>
    /// Looks up the named query parameter, sets its value and releases it.
    /// </summary>
    static void SetParameter(object parameters,string name,object value){object p=Get(parameters,"Item",name);try{Set(p,"Value",value);}finally{Release(p);}}
    /// <summary>
    /// Picks the first free name set. Suffix 1 adds nothing; later suffixes append "2", "3" and so
    /// on. The loop continues until no table, query or relation with any of the three names exists,
    /// so creation never collides with an existing object.
    /// </summary>
    internal static string[] AllocateNavigation(object application){object current=null,engine=null,ws=null,db=null;bool txn=false;string panel=null,element=null;try{current=Call(application,"CurrentDb");string name=Convert.ToString(Get(current,"Name"));engine=Get(application,"DBEngine");ws=Call(engine,"CreateWorkspace","SidebarSetup"+Guid.NewGuid().ToString("N"),"Admin","",2);db=Call(ws,"OpenDatabase",name,false,false,Convert.ToString(Get(current,"Connect")));Call(ws,"BeginTrans");txn=true;string rel=null,s=null;for(int suffix=1;;suffix++){s=suffix==1?"":suffix.ToString(System.Globalization.CultureInfo.InvariantCulture);panel="TorteVikSidebarPanels"+s;element="TorteVikSidebarPanelElements"+s;rel="FK_TorteVikSidebarPanel"+s;if(!HasTable(db,panel)&&!HasTable(db,element)&&!HasNamedMember(db,"QueryDefs",panel)&&!HasNamedMember(db,"QueryDefs",element)&&!HasNamedMember(db,"Relations",rel))break;}
// The panel table is keyed by its sort order, so PanelSortOrder doubles as the panel identity.
Call(db,"Execute","CREATE TABLE ["+panel+"] (PanelSortOrder LONG CONSTRAINT [PK_CDbPanels"+s+"] PRIMARY KEY,PanelCaption TEXT(255))",128);
// Elements are keyed by panel and position. ElementKey is unique and required, because numbered
// saves locate rows by that key.
Call(db,"Execute","CREATE TABLE ["+element+"] (PanelSortOrder LONG NOT NULL,ElementSortOrder LONG NOT NULL,ElementCaption TEXT(255),ElementKey TEXT(255) NOT NULL,ElementIcon LONG,CONSTRAINT [PK_CDbElements"+s+"] PRIMARY KEY(PanelSortOrder,ElementSortOrder),CONSTRAINT [UX_CDbElementKey"+s+"] UNIQUE(ElementKey))",128);
object tables=null,el=null,fs=null,key=null,icon=null,rls=null,f=null,relations=null;
// TableDefs must be refreshed before the new element table can be fetched. Empty keys are
// disallowed, and new elements default to icon 0. A relation on PanelSortOrder then links elements
// to their panel.
try{tables=Get(db,"TableDefs");Call(tables,"Refresh");el=Get(tables,"Item",element);fs=Get(el,"Fields");key=Get(fs,"Item","ElementKey");Set(key,"AllowZeroLength",false);icon=Get(fs,"Item","ElementIcon");Set(icon,"DefaultValue","0");rls=Call(db,"CreateRelation",rel,panel,element,256);f=Call(rls,"CreateField","PanelSortOrder");Set(f,"ForeignName","PanelSortOrder");{object relationFields=Get(rls,"Fields");try{Call(relationFields,"Append",f);}finally{Release(relationFields);}}relations=Get(db,"Relations");Call(relations,"Append",rls);
}finally{Release(relations);Release(f);Release(rls);Release(icon);Release(key);Release(fs);Release(el);Release(tables);}
// Returns the panel and element table names only after a successful commit. Any failure rolls back
// all of the created objects.
Call(ws,"CommitTrans");txn=false;return new[]{panel,element};}finally{if(txn&&ws!=null)try{Call(ws,"Rollback");}catch{}if(db!=null)try{Call(db,"Close");}catch{}if(ws!=null)try{Call(ws,"Close");}catch{}Release(db);Release(ws);Release(engine);Release(current);}}
    /// <summary>
    /// Case-insensitive name search over any named DAO collection.
    /// </summary>
    static bool HasNamedMember(object db,string collection,string name){object members=null;try{members=Get(db,collection);for(int i=0;i<Convert.ToInt32(Get(members,"Count"));i++){var item=Get(members,"Item",i);try{if(string.Equals(Convert.ToString(Get(item,"Name")),name,StringComparison.OrdinalIgnoreCase))return true;}finally{Release(item);}}return false;}finally{Release(members);}}
    /// <summary>
    /// Column names follow the mode. When the action type and object columns are missing, each item
    /// defaults to a form named after its key. Output order follows the given rows, not the table.
    /// Rows whose key is hidden or absent are dropped. A duplicate key throws from Dictionary.Add.
    /// </summary>
    internal List<SidebarItem> ReadNavigationItems(List<IconPickerRow> rows){object db=null,rs=null;var items=new List<SidebarItem>();try{db=CurrentDatabase();string keyField=Numbered?"ElementKey":"ItemID";string visibleField=Numbered?"ElementVisible":"IsVisible";string typeField=Numbered?"ElementActionType":"ActionType";string targetField=Numbered?"ElementObjectName":"ObjectName";bool hasVisible=HasField(db,table,visibleField);bool hasDetails=HasField(db,table,typeField)&&HasField(db,table,targetField);var byKey=new Dictionary<string,SidebarItem>();rs=Call(db,"OpenRecordset","SELECT * FROM ["+table+"]"+(hasVisible?" WHERE ["+visibleField+"]<>0":""),4);while(!Convert.ToBoolean(Get(rs,"EOF"))){string key=Convert.ToString(Field(rs,keyField));byKey.Add(key,new SidebarItem(key,"","",hasDetails?Convert.ToString(Field(rs,typeField)):"Form",hasDetails?Convert.ToString(Field(rs,targetField)):key));Call(rs,"MoveNext");}foreach(var row in rows){SidebarItem source;if(byKey.TryGetValue(row.Key,out source))items.Add(new SidebarItem(row.Key,row.Caption,row.IconKey,source.ActionType,source.ObjectName){PanelKey=row.PanelKey});}return items;}finally{if(rs!=null)try{Call(rs,"Close");}finally{Release(rs);}Release(db);}}
    /// <summary>
    /// A database null counts as icon 0, and a negative number throws. The display key is "0" for
    /// no icon, otherwise the matching icon's key, or the bare number if no icon matches. For
    /// example, 7 with no match gives "7". originals keeps null for database nulls so the save's
    /// comparison matches.
    /// </summary>
    List<IconPickerRow> ReadNumbered(object db){object rs=null;var rows=new List<IconPickerRow>();originals=new Dictionary<string,string>();try{rs=Call(db,"OpenRecordset","SELECT * FROM ["+table+"] ORDER BY PanelSortOrder,ElementSortOrder",4);while(!Convert.ToBoolean(Get(rs,"EOF"))){string key=Convert.ToString(Field(rs,"ElementKey"));object value=Field(rs,"ElementIcon");int number=value==DBNull.Value?0:Convert.ToInt32(value);if(number<0)throw new InvalidOperationException("Icon numbers cannot be negative: "+number);var icon=SidebarIcon.All.Concat(owner?.EmbeddedAssets??new SidebarIcon[0]).FirstOrDefault(i=>i.Number==number);string iconKey=number==0?"0":icon?.Key??number.ToString(System.Globalization.CultureInfo.InvariantCulture);originals.Add(key,value==DBNull.Value?null:number.ToString(System.Globalization.CultureInfo.InvariantCulture));rows.Add(new IconPickerRow(key,Convert.ToString(Field(rs,"ElementCaption")),iconKey,Convert.ToString(Field(rs,"PanelSortOrder"))));Call(rs,"MoveNext");}return rows;}finally{if(rs!=null)try{Call(rs,"Close");}finally{Release(rs);}}}
    /// <summary>
    /// Panel keys are the PanelSortOrder text, the same value ReadNumbered puts into each row's
    /// panel key.
    /// </summary>
    List<SidebarPanel> ReadNumberedPanels(object db){ValidateTable(db,panelTable);object rs=null;var panels=new List<SidebarPanel>();try{rs=Call(db,"OpenRecordset","SELECT PanelSortOrder,PanelCaption FROM ["+panelTable+"] ORDER BY PanelSortOrder",4);while(!Convert.ToBoolean(Get(rs,"EOF"))){panels.Add(new SidebarPanel(Convert.ToString(Field(rs,"PanelSortOrder")),Convert.ToString(Field(rs,"PanelCaption")),"0"));Call(rs,"MoveNext");}return panels;}finally{if(rs!=null)try{Call(rs,"Close");}finally{Release(rs);}}}
    /// <summary>
    /// Validates every change before opening a transaction. The key must have been loaded, and the
    /// value must be "0" or the key of an icon with a positive number among built-in, embedded or
    /// imported icons. Imports only supply numbers here; nothing is written to an asset table.
    /// </summary>
    void SaveNumbered(IReadOnlyDictionary<string,string> changes, IEnumerable<SidebarIcon> imports){if(changes.Count==0)return;var icons=SidebarIcon.All.Concat(owner?.EmbeddedAssets??new SidebarIcon[0]).Concat(imports).ToList();var numbers=new Dictionary<string,int>();foreach(var pair in changes){if(!originals.ContainsKey(pair.Key))throw new InvalidOperationException("Menu item was not loaded: "+pair.Key);var icon=icons.FirstOrDefault(i=>i.Key==pair.Value);if(pair.Value!="0"&&(icon==null||icon.Number<=0))throw new InvalidOperationException("Invalid icon selection.");numbers.Add(pair.Key,pair.Value=="0"?0:icon.Number);}object current=null,engine=null,ws=null,db=null;bool txn=false;
        // Each UPDATE finds the element by key and checks it against the original number, where a
        // null original matches only a null value. Exactly one row must change. originals then
        // holds the new numbers as invariant text, ready for the next comparison.
        try{current=CurrentDatabase();engine=Get(application,"DBEngine");ws=Call(engine,"CreateWorkspace","Sidebar"+Guid.NewGuid().ToString("N"),"Admin","",2);db=Call(ws,"OpenDatabase",database,false,false,Convert.ToString(Get(current,"Connect")));Call(ws,"BeginTrans");txn=true;foreach(var pair in numbers){object q=null,pars=null;try{q=Call(db,"CreateQueryDef","","PARAMETERS pNew Long,pOld Long,pKey Text(255); UPDATE ["+table+"] SET ElementIcon=pNew WHERE ElementKey=pKey AND (ElementIcon=pOld OR (ElementIcon Is Null AND pOld Is Null))");pars=Get(q,"Parameters");SetParameter(pars,"pNew",pair.Value);SetParameter(pars,"pOld",originals[pair.Key]==null?DBNull.Value:int.Parse(originals[pair.Key],System.Globalization.CultureInfo.InvariantCulture));SetParameter(pars,"pKey",pair.Key);Call(q,"Execute",128);if(Convert.ToInt32(Get(q,"RecordsAffected"))!=1)throw new InvalidOperationException("A menu item changed since this window was opened. Nothing was saved. Reopen Settings.");}finally{Release(pars);Release(q);}}Call(ws,"CommitTrans");txn=false;foreach(var pair in numbers)originals[pair.Key]=pair.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);}finally{if(txn&&ws!=null)try{Call(ws,"Rollback");}catch{}if(db!=null)try{Call(db,"Close");}catch{}if(ws!=null)try{Call(ws,"Close");}catch{}Release(db);Release(ws);Release(engine);Release(current);}}
}
}
