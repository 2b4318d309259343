using MILEFEN.Survey.Common;
using MILEFEN.Survey.Common.Exceptions;
using MILEFEN.Survey.Common.Models;
using MILEFEN.Survey.Services.DAL;

namespace MILEFEN.Survey.Services
{
}
