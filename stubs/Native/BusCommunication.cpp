// Stand-in for the simulation platform's native bus module: it loads the bus configuration that the
// component writes and hands out the trigger requests that other bus participants queue. The extra
// export StandInRequestBusEvent plays such a participant for the example and the tests.
#include "BusModel.pb.h"

#include <algorithm>
#include <deque>
#include <fstream>
#include <map>
#include <string>
#include <vector>

namespace
{
  struct Cluster
  {
    std::string name;
    std::string uniqueId;
    int handleId;
    long long eventCount;
  };

  struct TriggerRequest
  {
    long long time;
    int handleId;
  };

  typedef void ( *Logger )( const char* message );

  Logger logger = nullptr;
  // Records are never freed, because a master keeps the pointers it was handed across model loads.
  std::vector<Cluster*> clusters;
  std::map<std::string, std::vector<Cluster*>> processClusters;
  std::deque<TriggerRequest> requests;
  bool connected = false;
  long long modelTime = 0;

  void Log( const std::string& message )
  {
    if( logger != nullptr )
    {
      logger( message.c_str() );
    }
  }

  template<typename Entries>
  void AddClusters( const Entries& entries )
  {
    for( const auto& entry : entries )
    {
      clusters.push_back( new Cluster{ entry.name(), entry.unique_id(), entry.handle_id(), 0 } );
    }
  }

  // Ties the application of each request to the cluster that the request names.
  template<typename Entries>
  void AddRequests( const Entries& entries )
  {
    for( const auto& request : entries )
    {
      for( auto cluster : clusters )
      {
        if( cluster->uniqueId != request.cluster_id() )
        {
          continue;
        }
        auto& tied = processClusters[request.application_id()];
        if( std::find( tied.begin(), tied.end(), cluster ) == tied.end() )
        {
          tied.push_back( cluster );
        }
      }
    }
  }
}

extern "C"
{
  void InterOpAccessInitialize( Logger loggerFunction )
  {
    logger = loggerFunction;
  }

  void InterOpAccessDeinitialize()
  {
    clusters.clear();
    processClusters.clear();
    requests.clear();
    connected = false;
    logger = nullptr;
  }

  bool InterOpAccessLoadModel( const char* filePath )
  {
    BusConfiguration configuration;
    std::ifstream file( filePath, std::ios::binary );
    if( !file || !configuration.ParseFromIstream( &file ) )
    {
      Log( std::string( "Bus model load failed: " ) + filePath );
      return false;
    }
    clusters.clear();
    processClusters.clear();
    AddClusters( configuration.can_clusters() );
    AddClusters( configuration.lin_clusters() );
    AddClusters( configuration.fr_clusters() );
    AddClusters( configuration.eth_clusters() );
    AddRequests( configuration.can_requests() );
    AddRequests( configuration.lin_requests() );
    AddRequests( configuration.fr_requests() );
    AddRequests( configuration.eth_requests() );
    Log( "Bus model loaded with " + std::to_string( clusters.size() ) + " clusters: " + filePath );
    return true;
  }

  bool InterOpAccessGetMapping( const char* processId, int* arraySize, Cluster** handlePtrArray, int* handleIdArray )
  {
    const auto& tied = processClusters[processId];
    int count = static_cast<int>( tied.size() );
    if( count > *arraySize )
    {
      *arraySize = count;
      return false;
    }
    for( int i = 0; i < count; i++ )
    {
      handlePtrArray[i] = tied[i];
      handleIdArray[i] = tied[i]->handleId;
    }
    *arraySize = count;
    return true;
  }

  bool StandInRequestBusEvent( long long time, int clusterHandleId )
  {
    for( auto cluster : clusters )
    {
      if( cluster->handleId == clusterHandleId )
      {
        requests.push_back( TriggerRequest{ time, clusterHandleId } );
        return true;
      }
    }
    return false;
  }

  bool InterOpAccessGetTriggerRequests( int* arraySize, long long* timestampArray, int* handleIdArray )
  {
    int count = 0;
    while( connected && count < *arraySize && !requests.empty() )
    {
      timestampArray[count] = requests.front().time;
      handleIdArray[count] = requests.front().handleId;
      requests.pop_front();
      count++;
    }
    *arraySize = count;
    return connected && !requests.empty();
  }

  void InterOpAccessReset()
  {
    requests.clear();
  }

  void InterOpAccessOnModelTrigger( long long currentTime )
  {
    modelTime = currentTime;
  }

  void InterOpAccessOnEventTrigger( long long currentTime, Cluster* cluster )
  {
    cluster->eventCount++;
    Log( "Bus event " + std::to_string( cluster->eventCount ) + " on cluster " + cluster->name + " at " +
      std::to_string( currentTime ) + " ns" );
  }

  void InterOpAccessConnect()
  {
    connected = true;
  }

  void InterOpAccessDisconnect()
  {
    connected = false;
  }
}
