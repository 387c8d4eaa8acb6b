/*
 * Declares an empty repository type that only inherits from BaseRepository.
 */
using System;
using System.Data.SqlClient;

namespace VetWebApi.Repository
{
    public class Version : BaseRepository
    {
    }
}
