/*
 * Looks up SQL text by enum member: each EnumSQL value keys an entry in the static sqlDictionary,
 * and getSqlCommandString returns that entry. An entry is a literal SELECT, a statement built by
 * one of the static get...Query methods, or a single bare identifier instead of a statement. The
 * dictionary is filled once during type initialization, so the query methods run at that point;
 * they only return literals and depend on no other state.
 */
using System.Collections.Generic;
using System.Linq;

public class SQLCommandsHelper
{
    /// <summary>
    /// Adding a member needs a matching dictionary entry, otherwise getSqlCommandString throws for
    /// it.
    /// </summary>
    public enum EnumSQL
    {
        getLiveStockInseminType,
        getLivestockReprodResultType,
        getAcSetOfItemAgroActivities,
        getAcTaskAgroActivities,
        getWorkersListOld,
        getDataBaseVersion,
        getLiveStockOrientation,
        /// <summary>
        /// Its query excludes workers whose code is empty; rows with a NULL code drop out as well,
        /// since NULL &lt;&gt; '' is not true.
        /// </summary>
        getWorkersList,
        /// <summary>
        /// Its query prefixes the inventory number with 'O' without trimming, while
        /// getFixedAssetsQuery trims first, so an inventory number with trailing spaces gives
        /// different tool IDs from the two queries.
        /// </summary>
        getToolsList,
        getAgroTrmtType,
        getGMIDS,
        getAgroCycle,
        getLiveStockMoveOutTypes,
        getOurAnimalsGmidList,
        getSetLiveStockMoveType,
        getAgroProtectionType,
        getProtectOnForecast,
        getWarehouse,
        /// <summary>
        /// Its query lists pastures newest first and calls a scalar function per row to build
        /// acFieldList. Because the join is inner, it drops pastures whose classification has no
        /// category row.
        /// </summary>
        getPasture,
        getAcClassifName,
        getCountries,
        getVetEventType,
        getVets,
        getAnimalHealthStatus,
        getTypeArrival,
        getGenoType,
        getAllGerksData,
        addLivestockCard,
        addPasture,
        addLiveStockReprodCalf,
        addMoveAnimals,
        addLocationIntoSetSubj,
        cancelAnimalsElimination,
        stornoAnimalsElimination,
        stornoAnimalsArrival,
        saveCalendar,
        getLatestRowVersion,
        getEcoStatus,
        getTFaLivestock,
        getTFaLivestockHealth,
        getFieldOrientation,
        /// <summary>
        /// Its query finds the worker for the connection's SQL Server ORIGINAL_LOGIN(), so the
        /// result depends on how the connection logged in; the outer join gives a NULL acWorker
        /// when the contact has no matching person.
        /// </summary>
        getMainWorker,
        getWineSort,
        getWineSortWithStock,
        getWineCellars,
        getWineType,
        getWorkers,
        getFixedAssets,
        getReceivedGrapes,
        getByproductItems,
        getReceivingWarehouse,
        getUsedMaterial,
        getWineScale,
        getWineScaleValues,
        getWineQuality,
        /// <summary>
        /// This query and getAnalysisKind read the same table and help context and differ only in
        /// the anNo values selected.
        /// </summary>
        getAnalysisType,
        getAnalysisKind,
        setRecalcAnimalStatus,
        getFertPlanFertilizer,
        moveAnimalsOut,
        getFADNBookcoded,
        getEFOSDevice,
        getEFOSEvent
    };

    /// <summary>
    /// Built with a collection initializer, so a duplicate key here would throw during type
    /// initialization and make the whole class unusable.
    /// </summary>
    public static Dictionary<EnumSQL, string> sqlDictionary = new Dictionary<EnumSQL, string>()
    {
        { EnumSQL.getLiveStockInseminType, "select acType, acName from tFA_SetLiveStockInseminType" },
        { EnumSQL.getLivestockReprodResultType, "select acType, acName from tFA_SetLSReprodResultType" },
        { EnumSQL.getAcSetOfItemAgroActivities, "select acIdent, acName from tHE_SetItem where acSetOfItem in (select acSetOfItemAgroActivities from tFA_Param) order by acIdent" },
        { EnumSQL.getAcTaskAgroActivities, "select acType, acName from  tFA_SetAgroTask" },
        { EnumSQL.getWorkersListOld, "select acSubject,acName from vFA_Prsn" },
        { EnumSQL.getDataBaseVersion, "select anBuildNo from tPA_SysParamSys" },
        { EnumSQL.getLiveStockOrientation, "select acType, acName from  tFA_SetLiveStockOrientation" },
        { EnumSQL.getWorkersList, "select acWorker, acSurname, acName from tHR_Prsn where acWorker <> ''" },
        { EnumSQL.getToolsList, "select 'O'+ acInventNum as acToolID, acInventNum, acName from tHE_FA where acIsWorkEquip ='T'" },
        { EnumSQL.getAgroTrmtType, "select acCode, acName from tFA_SetAgroTrmtType" },
        { EnumSQL.getGMIDS, "select acSubject as acLocationID,acName2 as acLocationName,acName3 from vFA_SubjGmid" },
        { EnumSQL.getAgroCycle, "select anQId, acWOKey,acIsPermCrop,adDateStartPlan,adDateEndPlan,adDateEnd,acCostDrv,acIdent,anPlanQty,acUM,adDate,acNote,acCycleStatus,acCostDrvName from vFA_WOAgroCycle" },
        { EnumSQL.getLiveStockMoveOutTypes, "select * from vFA_M_SetLiveStockMoveType where acGroupCode='OUT'" },
        { EnumSQL.getOurAnimalsGmidList, "select * from vFA_M_OurAnimalsGmidList" },
        { EnumSQL.getSetLiveStockMoveType, "select * from vFA_M_SetLiveStockMoveTypeM" },
        { EnumSQL.getAgroProtectionType, "select anNo,acName,acIsChemical from tFA_SetAgroProtectionType" },
        { EnumSQL.getProtectOnForecast, "select acName, acDescription from tFA_SetProtectOnForecast" },
        { EnumSQL.getWarehouse, "select acSubject,acName2 from tHE_SetSubj where acWarehouse='T'" },
        { EnumSQL.getPasture, @"select anNo,adDate,adDateEnd,acSetOfAnimalType,acAnimalClassif,anLStockUnits,acNote,SI.acName, (select dbo.fFA_M_GetPastureFieldsList (anNo)) as acFieldList
from  tFA_Pasture PA 
join tHE_SetItemCateg SI on SI.acClassif=PA.acAnimalClassif 
order by adDate desc" },
        { EnumSQL.getAcClassifName, "select acClassif,acName,acSetOfItem from tHE_SetItemCateg where acSetOfItem='903' or acSetOfItem='905' or acSetOfItem='915' or acSetOfItem='906'" },
        { EnumSQL.getCountries, "select acCountry,acISOCode from vHE_SetCountry order by acCountry" },
        { EnumSQL.getVetEventType, "select acCode,acName from tFA_SetVetEventType" },
        { EnumSQL.getVets, "select acVetService, anVetNo, acVetName, acVetNameAndService from vFA_Vets order by acVetName" },
        { EnumSQL.getAnimalHealthStatus, "select acStatusCode,acStatusName from tFA_SetOfAnimalStatus where acStatusType = 'HS'" },
        { EnumSQL.getTypeArrival, "select acCode,acName from tFA_SetLiveStockMoveType where acGroupCode = 'IN'" },
        { EnumSQL.getGenoType, "select acCode,anNSP from tFA_LiveStockGenotype" },
        { EnumSQL.getAllGerksData, "select acGerk, anLatitude, anLongitude, acGeometry_GPS, acName2 from tFA_Gerk G join tHE_SetSubj S on S.acSubject = G.acGERK" },
        { EnumSQL.getEcoStatus, "select acCode, acName from tFA_SetEcoStatus" },
        { EnumSQL.getLatestRowVersion, "SELECT CAST(@@DBTS AS BIGINT)  as RecordVersion" },
        { EnumSQL.getTFaLivestock, "select *,CAST(versionNumber AS BIGINT)  as RecordVersion from tFA_LiveStock where versionNumber > @RecordVersion" },
        { EnumSQL.getTFaLivestockHealth, "select *,CAST(versionNumber AS BIGINT)  as RecordVersion from tFA_LiveStockHealth where versionNumber > @RecordVersion" },
        { EnumSQL.saveCalendar, "pFA_M_saveCalendar" },
        { EnumSQL.addLivestockCard, "pFA_DoPostLiveStock" },
        { EnumSQL.addPasture, "pFA_DoPostPasture" },
        { EnumSQL.addLiveStockReprodCalf, "pFA_M_AddLiveStockReprodCalf" },
        { EnumSQL.addMoveAnimals, "pFA_M_MoveAnimals" },
        { EnumSQL.addLocationIntoSetSubj, "pFA_M_InsertLocationIntoSetSubj" },
        { EnumSQL.cancelAnimalsElimination, "pFA_CancelAnimalsElimination" },
        { EnumSQL.stornoAnimalsElimination, "pFA_StornoAnimalsElimination" },
        { EnumSQL.stornoAnimalsArrival, "pFA_StornoAnimalsArrival" },
        { EnumSQL.getFieldOrientation, "select acOrientation,acName from tFA_SetFieldOrientation" },
        { EnumSQL.getWineType, "select anWineType, acWineType from tFA_SetOfWineType" },
        { EnumSQL.getWineSort, "select acIdent, acName, acUM, anWineType, anColor from vFA_SetWineSort" },
        { EnumSQL.getWineCellars, @"select distinct acWineCellarSubject, CL.acName2 as acWineCellarSubjectName from tFA_WineCellar WC join tHE_SetSubj CL on (WC.acWineCellarSubject = CL.acSubject)" },
        { EnumSQL.getWorkers, "select acWorker from tHR_Prsn where acWorker <> ''" },
        { EnumSQL.getFixedAssets, getFixedAssetsQuery() },
        { EnumSQL.getReceivedGrapes, getReceivedGrapesQuery() },
        { EnumSQL.getByproductItems, getByproductItemsQuery() },
        { EnumSQL.getReceivingWarehouse, getReceivingWarehouseQuery() },
        { EnumSQL.getUsedMaterial, getUsedMaterialQuery() },
        { EnumSQL.getWineSortWithStock, getWineSortWithStockQuery() },
        { EnumSQL.getWineScale, "select acSetOfWineScale, acName from tFA_SetOfWineScale" },
        { EnumSQL.getWineScaleValues, "select anOechsle, anBaume, anBrix, anSugar, anAlcohol, anDensity from tFA_SetWineScale " },
        { EnumSQL.getWineQuality, "select acWineQuality as acCode, acWineQualityName as acName from tFA_SetOfWineQuality" },
        { EnumSQL.getAnalysisType, "select ACCAPTION as acCode, ACDESCR as acName from tPA_SysIrisItem where (ANHELPCONTEXT = 1004381) and (anNo in (6,7))" },
        { EnumSQL.getAnalysisKind, "select ACCAPTION as acCode, ACDESCR as acName from tPA_SysIrisItem where (ANHELPCONTEXT = 1004381) and (anNo in (4,5))" },
        { EnumSQL.getFertPlanFertilizer, "select anSeqNo, acField, anPlanNo, acCycleID, acFertilizer, adDateUse, anQtyFertilizer, acUMFertilizer from tFA_FertPlanFertilizer" },
        { EnumSQL.getMainWorker, "select P.acWorker from tHE_SetSubjContact SC left outer join tHR_Prsn P on P.anUserId=SC.anUserID where SC.acUserId = ORIGINAL_LOGIN() " },
        { EnumSQL.getFADNBookcoded, "select acCode,acName,acDescription from  tFA_SetOfFadnParams where acLiveStock='T'" },
        { EnumSQL.moveAnimalsOut, "pFA_M_MoveAnimalsOut" },
        { EnumSQL.getEFOSDevice, "select id,name,latitude,longitude from tFA_EFOS_devices"},
        { EnumSQL.getEFOSEvent, "select * from tFA_EFOS_events"}
    };

    public static string getSqlCommandString(EnumSQL myEnum)
    {
        // The indexer throws KeyNotFoundException for a member without an entry rather than
        // returning null.
        string sqlCommand = sqlDictionary[myEnum];

        return sqlCommand;
    }

     public static string getReceivingWarehouseQuery()
    {
        // Returns warehouses flagged 'T' that are not used as a wine container; under SQL NOT IN
        // rules, a single NULL acWineContainerSubject in the subquery makes this return no rows.
        string query = @"select acSubject, acName2 from tHE_SetSubj 
                where (acWarehouse = 'T') and (acSubject not in (select acWineContainerSubject from tFA_WineCellar)) 
                order by acSubject";
        return query;
    }

    public static string getByproductItemsQuery()
    {
        string query = @"select acIdent, acName, acClassif, acSetOfItem, acUM 
                from tHE_SetItem 
                where acClassif = 'WN'";
        return query;
    }

    public static string getWineSortWithStockQuery()
    {
        // Returns one distinct row per item and serial number that has positive stock in the
        // warehouse of a wine container holding that item.
        string query = @"select distinct WC.acIdent, SI.acName, SSN.acSerialNo
                from tFA_WineCellar WC
                join tHE_SetItem SI on (SI.acIdent = WC.acIdent)
                join tHE_StockSerialNo SSN on (SI.acIdent = SSN.acIdent and SSN.acWarehouse = WC.acWineContainerSubject)
                where SSN.anStock > 0";
        return query;
    }

    public static string getUsedMaterialQuery()
    {
        // Returns one row per item and stock record, excluding item sets '903' through '906'.
        string query = @"select SI.acIdent, SI.acName, ST.acWarehouse, SI.acUM, ST.anStock
                from tHE_SetItem SI
                join tHE_Stock ST on (SI.acIdent = ST.acIdent)
                where acSetOfItem not in ('903','904','905','906')";
        return query;
    }

    public static string getFixedAssetsQuery()
    {
        // Builds the ID as 'O' plus the right-trimmed inventory number, so 'A12  ' becomes 'OA12';
        // distinct collapses any repeats the outer join to vFA_WOItemTools produces.
        string query = @"select distinct 'O'+ RTrim(T.acInventNum) as acToolID, T.acInventNum, T.acName as acToolName 
                from tHE_FA as T  
                left outer join vFA_WOItemTools WT on (WT.acType=T.acType and WT.acInventNum=T.acInventNum)
                where T.acType = 'O' and T.acIsWorkEquip ='T'  
                order by T.acInventNum";
        return query;
    }

    public static string getReceivedGrapesQuery()
    {
        // Returns only items classified 'VN' with positive stock, one row per warehouse, each
        // tagged with the constant 'F' as acIsSelfProduced and carrying the warehouse's
        // acStockInMinus.
        string query = @"select SI.acIdent, SI.acName, ST.anStock, acUM, ST.acWarehouse, 'F' as acIsSelfProduced, SU.acStockInMinus
                from tHE_SetItem SI
                join tHE_Stock ST on (SI.acIdent = ST.acIdent)
                join tHE_SetSubj SU on (SU.acSubject = ST.acWarehouse)
                where ST.anStock > 0 and acClassif = 'VN'";
        return query;
    }
}
