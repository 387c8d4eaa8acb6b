/*
 * Each method hands a fixed SELECT over one codebook table, together with the sync window, to the
 * shared GetChanged helper and returns its typed list. GetAllOffline bundles four animal codebooks
 * into one Codebooks object by running four such reads in turn.
 */
using System.Collections.Generic;
using VetWebApi.Models;
using VetWebApi.Models.Bill;
using VetWebApi.Repository.Animal;
using static VetWebApi.Models.InvoiceCodeBooked;

namespace VetWebApi.Repository
{
    /// <summary>
    /// Codebooks the mobile app keeps offline: payment methods, tax types, the animal codebook
    /// bundle, municipalities and post codes. Each list holds the rows changed inside the sync
    /// window.
    /// </summary>
    public class CodebookRepository : BaseRepository
    {
        public CodebookRepository(string sqlConnection) : base(sqlConnection)
        {
        }

        public List<PaymentMethod> GetAllInvoiceCodeBooksOffline(SyncTime syncTime)
        {
            // Only payment methods are read here, from tHE_SetPayMet.
            return GetChanged<PaymentMethod>("SELECT anQId, acPayMethod, acName, acFiscalGroup FROM tHE_SetPayMet", syncTime);
        }

        public Codebooks GetAllOffline(SyncTime syncTime)
        {
            // The four reads run one after another with the same syncTime, so every list in the
            // bundle covers the same window.
            return new Codebooks
            {
                animalTypes = GetChanged<AnimalType>("SELECT anQId, anTypeID, acName, abIsActive FROM tVT_AnimalType", syncTime),
                animalCategories = GetChanged<AnimalCategory>("SELECT anQId, anTypeID, anCategoryID, acName, abShowWaitingPeriod, anDataFormType, acPracticeType FROM tVT_AnimalCategory", syncTime),
                animalBreeds = GetChanged<AnimalBreed>("SELECT anQId, anTypeID, anCategoryID, anBreedID, acName FROM tVT_AnimalBreed", syncTime),
                waiteNote = GetChanged<WaiteNote>("SELECT anQId, anID, acName, acNote, abIsActive FROM tVT_WaiteNote", syncTime)
            };
        }

        public List<TaxType> GetAllTaxTypeOffline(SyncTime syncTime)
        {
            return GetChanged<TaxType>("SELECT anQId, acVATCode, acName, acActive, anVAT FROM tHE_SetTaxType", syncTime);
        }

        public List<Municipality> GetAllOfflineMuncipalities(SyncTime syncTime)
        {
            return GetChanged<Municipality>("SELECT anQId, acMunicipCode, acName FROM tHE_SetMunicipality", syncTime);
        }

        public List<MunicipalityCity> GetAllOfflinePostal(SyncTime syncTime)
        {
            // Rows carry acMunicipCode, the code column that GetAllOfflineMuncipalities also
            // returns, so post codes can be paired with municipalities.
            return GetChanged<MunicipalityCity>("SELECT anQId, acPost, acName, acMunicipCode FROM tHE_SetMunicipalityCity", syncTime);
        }
    }
}
